/*
 * Checks the ClickOnce deployment for a newer version in the background, installs it when one
 * exists and then shows a 30-second balloon asking for a restart.
 */
using Privemex.Framework;
using System.Deployment.Application;

namespace Fly
{
    /// <summary>Looks for a newer published version of Fly (ClickOnce) and installs it quietly, telling the user to restart.</summary>
    public static class UpdateClass
    {
        public static void FindUpdateSilent()
        {
            // Nothing happens when update checks are off or the program was not installed through
            // ClickOnce, where CurrentDeployment would throw.
            if (!Settings.CheckForUpdate || !ApplicationDeployment.IsNetworkDeployed) return;
            ApplicationDeployment deployment = ApplicationDeployment.CurrentDeployment;
            deployment.CheckForUpdateCompleted += (s1, e1) =>
            {
                if (e1.Error == null && e1.UpdateAvailable) deployment.UpdateAsync();
            };
            deployment.UpdateCompleted += (s2, e2) =>
            {
                if (e2.Error == null)
                    new IdeaMessage().BalloonNotify("update".Translate(), "updateInstalledRestart".Translate(), 30, IdeaMessage.DialogIcons.info);
            };
            // Started only after both handlers are attached, so the check's and the update's
            // completions reach them.
            deployment.CheckForUpdateAsync();
        }
    }
}
