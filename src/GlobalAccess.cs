/*
 * Holds process-wide settings as static properties and copies four configured image files from a
 * source folder into fixed file names under a destination folder, logging each step.
 * ReplaceImageFiles reads Favicon, LoginBackground, LoginLogo and NavbarLogo, so these must be set
 * before it runs.
 */
using System;
using System.IO;

namespace rPlanControl.dal
{
    public static class GlobalAccess
    {
        public static bool DocumentAccess { get; set; }

        public static string Favicon { get; set; }
        public static string LoginBackground { get; set; }
        public static string LoginLogo { get; set; }
        public static string NavbarLogo { get; set; }



        public static string Language { get; set; } = "es-ES";
        public static void ReplaceImageFiles(string sourcePath, string destinationPath)
        {


            // File.Create truncates any earlier log, so the file holds only the latest call.
            StreamWriter log = new StreamWriter(File.Create(Path.Combine(sourcePath, "imagereplacelog.txt")));
            try
            {
                // Path.Combine ignores the empty segment, so this is the source folder plus the
                // configured file name.
                string sourceFile1 = Path.Combine(sourcePath, "", Favicon);

                string destinationFile1 = Path.Combine(destinationPath, "assets", "images", "favicon.png");
                // Overwrite is true, so an existing file is replaced. A missing source file or a
                // null name throws, and the remaining copies are skipped.
                File.Copy(sourceFile1, destinationFile1, true);
                log.WriteLine($"{DateTime.Now.ToString()} - Favicon Replaced");

                string sourceFile2 = Path.Combine(sourcePath, "", LoginBackground);

                string destinationFile2 = Path.Combine(destinationPath, "background.png");
                File.Copy(sourceFile2, destinationFile2, true);

                log.WriteLine($"{DateTime.Now.ToString()} - Login Background Replaced");
                string sourceFile3 = Path.Combine(sourcePath, "", LoginLogo);

                string destinationFile3 = Path.Combine(destinationPath, "login_logo.png");
                File.Copy(sourceFile3, destinationFile3, true);
                log.WriteLine($"{DateTime.Now.ToString()} - Login Logo Replaced");


                string sourceFile4 = Path.Combine(sourcePath, "", NavbarLogo);

                string destinationFile4 = Path.Combine(destinationPath, "assets", "images", "navbar_logo.png");
                File.Copy(sourceFile4, destinationFile4, true);
                log.WriteLine($"{DateTime.Now.ToString()} - Navbar Logo Replaced");



            }
            catch (Exception ex)
            {

                // The exception is written to the log and not rethrown, so callers get no signal
                // that a copy failed.
                log.WriteLine(DateTime.Now);
                log.WriteLine(ex.Message);
                log.WriteLine(ex.StackTrace);
            }

            log.Flush();
            log.Close();
            log.Dispose();

        }

    }
}
