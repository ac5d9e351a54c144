/*
 * Tests that the DatabaseDirName override moves only the server database, and that an empty value
 * falls back to the application folder. SystemInfo.Instance is a shared singleton, so the override
 * is undone in a finally block even when an assertion fails.
 */
using System.IO;
using Xunit;

namespace Security.Tests
{
    public class SystemInfoTests
    {
        [Fact]
        public void DatabaseDirName_OverrideMovesOnlyTheServerDatabase()
        {
            var info = SystemInfo.SystemInfo.Instance;
            // The client path is captured before the override, so it can be compared after the
            // override is set.
            var clientPath = info.ClientDatabasePath;

            info.DatabaseDirName = "/srv/data";
            try
            {
                Assert.Equal(Path.Combine("/srv/data", "DorriNor_Server.sqlite"), info.ServerDatabasePath);
                Assert.Equal(clientPath, info.ClientDatabasePath);
            }
            finally
            {
                // An empty string clears the override: the getter then reports ApplicationDirName,
                // as the asserts below check.
                info.DatabaseDirName = "";
            }

            Assert.Equal(info.ApplicationDirName, info.DatabaseDirName);
            Assert.Equal(Path.Combine(info.ApplicationDirName, "DorriNor_Server.sqlite"), info.ServerDatabasePath);
            Assert.Equal(Path.Combine(info.ApplicationDirName, "DorriNor.project"), info.ProjectFilePath);
        }
    }
}
