/*
 * Returns the folder of the running assembly by taking the directory part of its location.
 */
using System.Reflection;

namespace rPlanControl.dal.Models
{
    public static class AppSettingsJson
    {
        public static string ApplicationExeDirectory()
        {
            var location = Assembly.GetExecutingAssembly().Location;
            return System.IO.Path.GetDirectoryName(location);
        }
    }

}
