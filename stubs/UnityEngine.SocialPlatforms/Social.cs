// Stands in for UnityEngine.Social, the game-services front (Game Center / Google Play). Sign-in fails:
// the local user never authenticates, reports fail and no achievement is loaded.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public static class Social
    {
        private class LocalUser : ILocalUser
        {
            public string id { get { return string.Empty; } }
            public bool authenticated { get { return false; } }

            public void Authenticate(Action<bool> callback)
            {
                callback?.Invoke(false);
            }
        }

        public static ILocalUser localUser { get; } = new LocalUser();

        public static void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
        {
            callback?.Invoke(new IAchievementDescription[0]);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            callback?.Invoke(new IAchievement[0]);
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            callback?.Invoke(false);
        }

        public static void ShowAchievementsUI()
        {
        }
    }
}
