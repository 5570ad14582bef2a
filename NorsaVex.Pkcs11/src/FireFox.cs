/*
 * Registers a PKCS#11 library as a security module in every Firefox profile of the current user.
 * The library is first copied into a draretec folder under the user's application data. Embedded
 * resource files are unpacked into that folder's bin subfolder, and modutil is then run twice per
 * profile, once to delete and once to add the module. The bin folder is removed afterwards even if
 * registration fails. A FireFoxException is thrown when no profile is found or when the add step
 * fails in every profile.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using NorsaVex.Pkcs11.Properties;

namespace NorsaVex.Pkcs11
{
    public class FireFox
    {
        /// <summary>
        /// Each entry is looked up as a resource by its text before the first dot, so
        /// "cert8.db_DefCert" is looked up as "cert8".
        /// </summary>
        private static readonly string[] _baFiles =
        {
            "cert9.db",
            "key4.db",
            "pkcs11.txt",
            "secmod.db",
            "cert_MyPortal.der",
            "ca_Lorredex.pfx",
            "cert8.db_DefCert",
            "key3.db_DefCert",
            "pkcs11.txt_DefCert",
            "secmod.db_DefCert"
        };

        public static void InstallToFirefox(string libraryPath, Manufacturer manufacturer, bool copy = true)
        {
            var appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var draretecFolder = appdata + @"\draretec\";
            Directory.CreateDirectory(draretecFolder);

            string library;
            // The module name joins the manufacturer and the library's base name, as in "Acme lib"
            // for C:\x\lib.dll; the delete step uses the same name.
            var name = manufacturer + " " + Path.GetFileNameWithoutExtension(libraryPath);

            if (copy)
            {
                // The copy stays beside the bin folder, which is deleted at the end, so the module
                // that Firefox registers keeps its file.
                library = draretecFolder +
                          libraryPath.Split('\\')[libraryPath.Split('\\').Count() - 1];
                File.Copy(libraryPath, library, true);
            }
            else
            {
                library = libraryPath;
            }

            // Runs before CreateFiles, so a missing profile folder throws before any bin folder
            // exists to clean up.
            var profileFolders = FindProfiles(appdata);

            if (profileFolders == null || profileFolders.Length == 0) throw new FireFoxException(ResourcesCommon.Firefox_NoProfile);

            var success = false;
            var log = "";

            CreateFiles(draretecFolder);
            try
            {
                // A single profile that accepts the module counts as success; log keeps only the
                // most recent error text.
                foreach (var profile in profileFolders)
                {
                    var process = StartAndWait(draretecFolder + @"bin\modutil.exe",
                        "-delete \"" + name + "\" -dbdir \"" + profile + "\" -force");
                    if (process.ExitCode != 0)
                    {
                        // Exit code 1 from the delete step is ignored. Other nonzero codes store
                        // stderr, which a later add failure overwrites.
                        if (process.ExitCode != 1) // Not error
                        {
                            log = process.StandardError.ReadToEnd();
                        }
                    }

                    var process2 = StartAndWait(draretecFolder + @"bin\modutil.exe",
                        "-add \"" + name + "\" -libfile \"" + library + "\" -dbdir \"" + profile +
                        "\" -force");
                    // An add exit code of 0 or 1 counts as success.
                    if (process2.ExitCode != 0 && process2.ExitCode != 1) // 1 = Already installed, 
                    {
                        log = ResourcesCommon.Firefox_Error + Environment.NewLine + process2.StandardError.ReadToEnd() + @"Exit:" + process2.ExitCode;
                    }
                    else
                    {
                        success = true;
                    }
                }

                if (!success)
                {
                    throw new FireFoxException(log);
                }
            }
            finally
            {
                // Deletes the unpacked tools even when an exception escapes, but the copied
                // library stays in the draretec folder.
                Directory.Delete(Path.Combine(draretecFolder, "bin"), true);
            }
        }

        private static void CreateFiles(string draretecFolder)
        {
            var binPath = Path.Combine(draretecFolder, @"bin");
            Directory.CreateDirectory(binPath);

            foreach (var file in _baFiles)
            {
                // Resources that are not found are skipped without error.
                var resource = _Resources.ResourceManager.GetObject(file.Split('.')[0]);
                if (resource != null)
                {
                    File.WriteAllBytes(Path.Combine(binPath, file), (byte[])resource);
                }
            }
        }

        private static Process StartAndWait(string process, string args)
        {
            var p = Process.Start(new ProcessStartInfo
            {
                FileName = process,
                Arguments = args,
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            });
            // Waits at most 10 seconds. Reading ExitCode on a process still running after that
            // throws InvalidOperationException.
            p?.WaitForExit(10000);
            return p;
        }

        private static string[] FindProfiles(string appdata)
        {
            try
            {
                // Only profile folders holding at least one .sqlite file at their top level are
                // kept. Any failure, such as a missing Profiles folder, becomes a
                // FireFoxException.
                return Directory.GetDirectories(appdata + @"\Mozilla\Firefox\Profiles")
                    .Where(x => Directory.GetFiles(x).Any(f => f.EndsWith(".sqlite"))).ToArray();
            }
            catch (Exception)
            {
                throw new FireFoxException(ResourcesCommon.Firefox_NoProfile);
            }
        }
    }
}
