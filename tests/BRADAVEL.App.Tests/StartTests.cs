/*
 * Launches the phone with the server stopped, dismisses the failed update alert, and checks that
 * the side menu entries and the empty questionnaire list are shown.
 */
using Xunit;

namespace BRADAVEL.App.Tests
{
    public class StartTests
    {
        [Fact]
        public void Job1_StartShowsTheSideMenuAndTheEmptyList()
        {
            new Server(running: false);
            var phone = new Phone();

            // With no server the update check fails first; its alert takes the first line.
            var screen = phone.Run("y", "tap 2", "quit");

            // The script ends with quit, after which the exit code is expected to be 0.
            Assert.Equal(0, phone.ExitCode);
            Assert.Contains("An error occurred while updating content", screen);
            foreach (var item in new[] { "Home", "Questionnaire", "Resources", "Tools", "Settings", "About" })
            {
                Assert.Contains(item, screen);
            }
            Assert.Contains("Create]", screen);
            Assert.Contains("Filter", screen);
        }
    }
}
