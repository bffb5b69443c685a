/*
 * Copies a folder tree with the Visual Basic file-system helper, overwriting existing files, and
 * opens a geodatabase workspace, choosing the factory from the path's ending.
 */
using ESRI.ArcGIS.DataSourcesGDB;

using Microsoft.VisualBasic.FileIO;


using ESRI.ArcGIS.Geodatabase;

namespace GEOToolkitHelperTools.OtherHelpers
{
    public static class OtherTools
    {
        public static void CopyFolder(string source, string destination)
        {

            Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(source, destination, true);

        }

        /// <summary>
        /// Izveido jaunu Esri Workspace no norādītā ceļa virknes. Atbalstīti *.gbd, *.mdb, *sde tipi.
        /// </summary>
        /// <param name="path">Datu bāzes ceļa virkne</param>
        /// <returns>Esri FeaturWorkspace interfeiss norādītam ceļam.</returns>
        public static IFeatureWorkspace OpenWorkspaceFormPath(string path)
        {
            IWorkspaceFactory workspaceFactory = null;
            // The last three characters pick the factory, so "x.gdb" gives "gdb"; the match is
            // case-sensitive, and a path shorter than three characters makes Substring throw.
            switch (path.Substring(path.Length - 3, 3))
            {
                case "gdb":
                    workspaceFactory = new FileGDBWorkspaceFactoryClass();
                    break;
                case "mdb":
                    workspaceFactory = new AccessWorkspaceFactoryClass();
                    break;
                case "sde":
                    workspaceFactory = new SdeWorkspaceFactoryClass();
                    break;
                default:
                    throw new System.IO.FileLoadException("Faila paplašinājums neatbilstošs");
            }



            // 0 is passed as the parent window handle; the cast throws if the opened workspace
            // lacks IFeatureWorkspace.
            return (IFeatureWorkspace)workspaceFactory.OpenFromFile(path, 0);
        }


    }
}
