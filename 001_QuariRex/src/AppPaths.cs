/*
 * Resolves the folders the program reads and writes: a data folder named by the first constructor
 * argument inside the user's Personal (Documents) folder, subfolders inside it, and the folder of
 * the running assembly. Every member built on DataFolder creates that folder when it is missing,
 * and the Ensure variants also create the combined folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

internal class AppPaths
{
    private string _applicationfoldername;
    private string _startupconfigurationfilename;
    /// <summary>
    /// With no arguments the data folder gets a fixed name and the configuration name is empty, so
    /// BaseFolder ends in just "Backup".
    /// </summary>
    public AppPaths() : this("Run - Algestart clock", "") { }
    public AppPaths(string applicationfoldername, string startupconfigurationfilename)
    {
        _applicationfoldername = applicationfoldername;
        _startupconfigurationfilename = startupconfigurationfilename;
    }

    public string RootFolder
    {
        get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
    }


    public string DataFolder
    {
        // The folder is checked on every read, so callers get it created on first use and never
        // have to create it themselves.
        get { var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _applicationfoldername);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path; }
    }
    public string ExportFolder
    {
        get { return (CombineWithBaseAndEnsure("Documents")); }
    }
    public string ImportFolder
    {
        get { return (CombineWithBaseAndEnsure("Templates")); }
    }
    public string BaseFolder
    {
        get { return (Path.Combine(DataFolder, _startupconfigurationfilename + "Backup")); }
    }
    public string CombineWithBase(string path)
    {
        return (Path.Combine(DataFolder, path));
    }

    public string CombinePaths(string path1, string path2)
    {
        return (Path.Combine(path1, path2));
    }

    public string CombineWithBaseAndEnsure(params string[] paths)
    {
        // DataFolder is put in front of the given parts, so ("Documents") yields
        // DataFolder\Documents; a rooted part would make Path.Combine drop the parts before it.
        string[] newarray = new string[paths.Length+1];
        newarray[0] = (DataFolder);
        Array.Copy(paths, 0, newarray, 1, paths.Length);

        var p = Path.Combine(newarray);
        if (!Directory.Exists(p))
        {
            Directory.CreateDirectory(p);
        }  
      
        return p;
    }

    public string CombineWithBaseFolder(params string[] paths)
    {
        string[] newarray = new string[paths.Length+1];
        newarray[0] = (DataFolder);
        Array.Copy(paths, 0, newarray, 1, paths.Length);

        return Path.Combine(newarray);
    }

     public string CombineAndEnsure(params string[] paths)
    {
        var newarray = new string[paths.Length];
        Array.Copy(paths, 0, newarray, 0, paths.Length);

        var p = Path.Combine(newarray);
        if (!Directory.Exists(p))
        {
            Directory.CreateDirectory(p);
        }  
      
        return p;
    }

}
