using System;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using Tao.OpenGl;
using Jalromex.Maths;

namespace Jalromex.Core
{
    /// <summary>
    /// Program base class to save typing
    /// </summary>
    public abstract class Program
	{
        // Implement this to specify a filename which is known to be in the Data directory for detection
        public abstract string KnownResourceFilename { get; }
        public static string DataPath
        {
            get
            {
                throw new System.Exception("Jalromex.Core.Program.DataPath has been deprecated. The application working folder should now be automatically set. No calls to DataPath should be necessary.");
            }
        }

        // Relative path from the executable to the Data directory, empty at first
        private string mDataPath = "";
		public Program()
		{
            // This runs from the base constructor, before the derived constructor body, so
            // KnownResourceFilename must not depend on fields the derived constructor sets.
            SetupDataPath(KnownResourceFilename);

            // Center the window
            System.Environment.SetEnvironmentVariable("SDL_VIDEO_CENTERED", "1", System.EnvironmentVariableTarget.Process);
        }

        protected void SetupDataPath(string testFilename)
        {
            bool success = false;

            // Find the data directory, don't go more than a few levels up
            for (int i = 0; i < 6; ++i)
            {
                // Take a little looksie to check we're in the right place
                if (!System.IO.File.Exists(System.IO.Path.Combine(mDataPath, testFilename)))
                {
                    // Oh no we're not, try one level up
                    mDataPath = "../" + mDataPath;
                }
                else
                {
                    success = true;
                    break;
                }
            }
            if (!success)
            {
                // Thrown when the file is not found within the six tried locations; the current
                // folder is then left unchanged.
                throw new System.IO.FileNotFoundException();
            }

            // On success the working folder becomes the data folder, so later loads use paths
            // relative to it.
            if (mDataPath != "")
            {
                System.IO.Directory.SetCurrentDirectory(mDataPath);
            }
            else
            {
                System.IO.Directory.SetCurrentDirectory(".");
            }

        }

        // Video resize events
        public delegate void OnVideoResizeEvent();
        public static OnVideoResizeEvent OnVideoResize = null;

	}
}
