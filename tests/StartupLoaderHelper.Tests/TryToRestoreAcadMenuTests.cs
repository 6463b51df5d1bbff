/*
 * Checks TryToRestoreAcadMenu through the registry and the backup it saves. On a profile with its
 * own menu it saves one entry of key path, menu and workspace. On an AdvanceSteel menu, or with no
 * menu at all, it saves nothing. Once the profile is switched to AdvanceSteel, the call writes the
 * saved menu and workspace back, and with true the menu is also loaded.
 */
using System;
using System.IO;
using Xunit;

namespace Autodesk.AdvanceSteel.StartupLoaderHelper.Tests
{
    public class TryToRestoreAcadMenuTests
    {
        readonly IAcadMainCUIHandler handler = new AcadMainCUIHandler();

        [Fact]
        public void BacksUpTheProfilesOwnMenuOnly()
        {
            using (new Profile("acad", "Drafting & Annotation"))
            {
                handler.TryToRestoreAcadMenu(false);
                RegValue saved = Assert.Single(Profile.Backup());
                Assert.Equal(Profile.Key, saved.regPath);
                Assert.Equal("acad", saved.cuixPath);
                Assert.Equal("Drafting & Annotation", saved.wscurrent);
            }
            // Each new Profile deletes the backup file, so an empty backup means this call saved
            // nothing.
            using (new Profile("AdvanceSteel", "Advance Steel"))
            {
                handler.TryToRestoreAcadMenu(false);
                Assert.Empty(Profile.Backup());
            }
            using (new Profile(null, "Drafting & Annotation"))
            {
                handler.TryToRestoreAcadMenu(false);
                Assert.Empty(Profile.Backup());
            }
        }

        [Fact]
        public void PutsBackTheMenuAndLoadsItWhenAsked()
        {
            // MenuFile holds an unexpanded %SLH_MENUS% path. The variable is set in the process
            // before any handler call.
            using (Profile profile = new Profile(Path.Combine("%SLH_MENUS%", "acad"), "Drafting & Annotation"))
            {
                Environment.SetEnvironmentVariable("SLH_MENUS", profile.Folder);
                string acad = profile.Menu("acad", ".cuix");
                handler.TryToRestoreAcadMenu(false);

                profile.Set("AdvanceSteel", "Advance Steel");
                handler.TryToRestoreAcadMenu(false);
                // With false the saved text comes back verbatim, still unexpanded.
                Assert.Equal(Path.Combine("%SLH_MENUS%", "acad"), profile.MenuFile);
                Assert.Equal("Drafting & Annotation", profile.Workspace);

                profile.Set("AdvanceSteel", "Advance Steel");
                handler.TryToRestoreAcadMenu(true);
                // With true, MenuFile becomes the expanded folder path plus .cuix, which is the
                // file made on disk.
                Assert.Equal(acad + ".cuix", profile.MenuFile);
                Assert.Equal("Drafting & Annotation", profile.Workspace);
            }
        }

        [Fact]
        public void BackupFollowsTheUsersOtherMenu()
        {
            using (Profile profile = new Profile("acad", "Drafting & Annotation"))
            {
                handler.TryToRestoreAcadMenu(false);
                // Only the workspace changes here, so the single entry is updated rather than
                // joined by a second one.
                profile.Set("acad", "3D Modeling");
                handler.TryToRestoreAcadMenu(false);
                Assert.Equal("3D Modeling", Assert.Single(Profile.Backup()).wscurrent);

                profile.Set("mymenu", "My Workspace");
                handler.TryToRestoreAcadMenu(false);
                RegValue saved = Assert.Single(Profile.Backup());
                Assert.Equal("mymenu", saved.cuixPath);
                Assert.Equal("My Workspace", saved.wscurrent);
            }
        }
    }
}
