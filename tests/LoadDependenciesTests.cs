/*
 * Checks that LoadDependencies returns without error for the test's own base directory, and throws
 * FileNotFoundException or a type derived from it for an empty folder.
 */
using System;
using System.IO;
using Xunit;

namespace RalbeTec.Reshare.Tests
{
    public class LoadDependenciesTests
    {
        [Fact]
        public void LoadsTheDllsFromTheGivenFolder()
        {
            ReshareRequestClient.LoadDependencies(AppDomain.CurrentDomain.BaseDirectory);
        }

        [Fact]
        public void FolderWithoutTheDllsThrows()
        {
            // A GUID-named folder under the temp path is new and so empty.
            var empty = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Assert.ThrowsAny<FileNotFoundException>(() => ReshareRequestClient.LoadDependencies(empty));
        }
    }
}
