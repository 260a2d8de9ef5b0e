using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace VeltaLix.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// The program saves its settings in the user's application data folder: on this machine
        /// that follows XDG_CONFIG_HOME, pointed at a fresh folder for the test run.
        /// </summary>
        [ModuleInitializer]
        internal static void UseTemporaryApplicationData()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("veltalix-tests").FullName);
        }
    }
}
