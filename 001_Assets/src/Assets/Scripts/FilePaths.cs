/*
 * Resolves a path relative to a fixed subfolder of the user's Documents folder to an absolute
 * path; a rooted relativePath replaces that base entirely.
 */
using System;
using System.IO;
using UnityEngine;

public static class FilePaths
{
    public static string getFolderPath(string relativePath)
    {
        return(System.IO.Path.GetFullPath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Parkitect/", relativePath)));
    }
}
