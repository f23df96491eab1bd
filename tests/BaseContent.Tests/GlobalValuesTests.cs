/*
 * Checks that GlobalValues.LogDir comes from the assembly's folder, with the working directory
 * moved to the temp folder and restored in finally so that later tests keep theirs.
 */
using System;
using System.IO;
using Xunit;

namespace BaseContent.Tests
{
    public class GlobalValuesTests
    {
        [Fact]
        public void LogDirIsTheLogsFolderBesideTheAssemblyWhateverTheWorkingDirectory()
        {
            String before = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = Path.GetTempPath();

                Assert.Equal(Path.GetDirectoryName(typeof(GlobalValues).Assembly.Location) + @"\Logs", GlobalValues.LogDir);
            }
            finally
            {
                Environment.CurrentDirectory = before;
            }
        }
    }
}
