// Stand-in for SteamManaged's ManagedSteam, the sign-in and achievement service. There is no
// service here: Init answers false, nothing is ever unlocked and no stats are kept.
namespace SteamManaged
{
    /// <summary>
    /// A sign-in and achievement service that never signs in.
    /// </summary>
    public class ManagedSteam
    {
        /// <summary>
        /// Tries to sign in; always fails.
        /// </summary>
        public bool Init()
        {
            return false;
        }

        public void RunFrame()
        {
        }

        public void Shutdown()
        {
        }

        public bool IsInitialised()
        {
            return false;
        }

        public bool IsReadyToReportAchievements()
        {
            return false;
        }

        public bool IsAchievementUnlocked(int id)
        {
            return false;
        }

        public void UnlockAchievement(int id)
        {
        }

        public void ClearAchievement(int id)
        {
        }
    }
}
