/*
 * Checks the VarDir settings tree and the Localisation string table. A tree built by indexing
 * names is saved and loaded back. Loading overwrites only the values the file names, and a file of
 * the wrong version is ignored. The language test covers column choice, escaped line breaks, blank
 * lines and fallbacks.
 */
using System.IO;
using System.Text;
using Eufloria;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class GameSettingsTests
    {
        [Fact]
        public void SettingsTreeSavesAndLoadsBack()
        {
            string file = Path.GetTempFileName();
            VarDir tree = new VarDir(null);
            // Indexing a name not yet present is relied on to create it, so a nested path is set
            // in one line.
            tree["audio"]["volume"].Set(0.5f);
            tree["audio"]["tracks"].Set(12);
            tree["player"].Set("Ann");
            tree.Save(file);

            VarDir loaded = new VarDir(null);
            loaded.Load(file);
            File.Delete(file);

            // Names saved in lower case are found with upper-case keys, so lookups ignore case.
            Assert.Equal(0.5f, loaded["AUDIO"]["VOLUME"].Float);
            Assert.Equal(VarValType.Int, loaded["audio"]["tracks"].Type);
            Assert.Equal(12, loaded["audio"]["tracks"].Int);
            Assert.Equal("Ann", loaded["player"].String);
        }

        [Fact]
        public void LoadingAFileOverridesOnlyTheValuesItHolds()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<?xml version=\"1.0\"?><DysonSettings version=\"0.3\">"
                + "<dir name=\"GAME\"><dir name=\"SPEED\" type=\"float\" value=\"2.5\"/></dir></DysonSettings>");
            VarDir tree = new VarDir(null);
            tree["game"]["speed"].Set(1.0f);
            tree["game"]["size"].Set(7);

            tree.Load(file);
            File.Delete(file);

            Assert.Equal(2.5f, tree["game"]["speed"].Float);
            Assert.Equal(7, tree["game"]["size"].Int);
            // The file names only GAME, and the tree still holds just that one top-level entry,
            // with size kept at 7.
            Assert.Equal(1, tree.Count);
            Assert.Equal(file, tree.LastLoadedFile);
        }

        [Fact]
        public void ObsoleteSettingsFileChangesNothing()
        {
            string file = Path.GetTempFileName();
            // A file marked version 0.2 is expected to change nothing, leaving the value at 1.
            File.WriteAllText(file, "<DysonSettings version=\"0.2\"><dir name=\"a\" type=\"int\" value=\"9\"/></DysonSettings>");
            VarDir tree = new VarDir(null);
            tree["a"].Set(1);

            tree.Load(file);
            File.Delete(file);

            Assert.Equal(1, tree["a"].Int);
        }

        [Fact]
        public void LanguageFileRules()
        {
            GameWorld.Start();
            string file = Path.GetTempFileName();
            // The header gives two language columns. The escaped \n stays a backslash and n in the
            // file and, like the hash in the German column, is expected back as a line break. The
            // blank line is skipped, and an empty German cell falls back to English.
            File.WriteAllText(file, "KEY^English^Deutsch\n"
                + "hello^Hello^Hallo\n"
                + "two^One\\nTwo^Eins#Zwei\n"
                + "\n"
                + "only^English only^\n", Encoding.UTF8);

            Globals.P.Language = 1;
            Localisation german = new Localisation(file);
            // Language 5 has no column, so English text is expected.
            Globals.P.Language = 5;
            Localisation unknown = new Localisation(file);
            File.Delete(file);

            Assert.Equal(2, german.NumLanguages);
            Assert.Equal("Hallo", german.GetString("hello"));
            Assert.Equal("Eins\nZwei", german.GetString("two"));
            Assert.Equal("English only", german.GetString("only"));
            // An unknown key comes back unchanged.
            Assert.Equal("missing", german.GetString("missing"));
            Assert.Equal("One\nTwo", unknown.GetString("two"));
        }
    }
}
