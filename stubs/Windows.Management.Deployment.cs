// Stand-in for the Windows Runtime app package store (Windows.Management.Deployment.PackageManager
// and Windows.ApplicationModel.Package) that UninstallManager uses, which exists only on Windows.
// Only the members called are here. The store is the folders LocalApplicationData\Packages\<family
// name>: a package is installed while its folder exists, and removing it deletes the folder. A
// package's full name here is its family name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel;

namespace Windows.ApplicationModel
{
    public class PackageId
    {
        public string FullName { get; internal set; }
    }

    public class Package
    {
        public PackageId Id { get; internal set; }
    }
}

namespace Windows.Management.Deployment
{
    public class PackageManager
    {
        private static string PackageFolder(string name)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", name);
        }

        // userSecurityId: empty for the current user, the only user whose store is here
        public IEnumerable<Package> FindPackagesForUser(string userSecurityId, string packageFamilyName)
        {
            if (Directory.Exists(PackageFolder(packageFamilyName)))
            {
                yield return new Package { Id = new PackageId { FullName = packageFamilyName } };
            }
        }

        public Task RemovePackageAsync(string packageFullName)
        {
            return Task.Run(() => Directory.Delete(PackageFolder(packageFullName), true));
        }
    }
}
