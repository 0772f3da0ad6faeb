/*
 * Turns FileSystem results into FileElement objects for a page. The page overloads take the server
 * from the page and the session cookie from SRTSession, whose read can redirect to the logon page.
 * The second SelectDirectoryContent overload takes both explicitly and does no session check.
 * Paths are virtual and slash-separated, with "/" as the root.
 */
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System;

using SRT.Titan;
using SRT.Titan.Interop;
/// <summary>
/// Chooses which entries SelectDirectoryContent keeps; the folder test uses the 0x10 attribute bit.
/// </summary>
public enum ListFilter
{
    NoFilter = 0,   // All files and folders
    Folders,        // Folders only
    Files,          // Files only
}

public static class RemoteContentProvider
{
    /// <summary>
    /// Returns null when there is no file system, the lookup fails or the result isn't a
    /// DataRecord; callers such as IsDirectory treat all of these as a missing item.
    /// </summary>
    public static FileElement GetFileElement(SRTPage page, string path)
    {
        FileElement retVal = null;
        FileSystem fs = page.SRTServer.CreateFileSystem();

        if (fs != null)
        {
            ServerAPIResult result = fs.GetObject(page.SRTSession, path);
            if (result.ErrorCode == 0)
            {
                DataRecord dr = result.Result as DataRecord;
                if (dr != null)
                {
                    retVal = new FileElement(dr);
                }
            }
        }
        return retVal;
    }

    public static bool IsDirectory(SRTPage page, string path)
    {
        bool retVal = false;

        // 1. Check for root
        // 2. Call GetObject to find out if it's a file or folder
        if(path == "/")
        {
            retVal = true;
        }
        else
        {
            FileElement fe = GetFileElement(page, path);
            // An unknown path gives a null element and so false.
            if (fe != null && (fe.Behavior & FileElement.folderBehavior) == FileElement.folderBehavior)
            {
                retVal = true;
            }
        }
        return retVal;
    }

    /// <summary>
    /// Pure string work with no server call: "/docs/a.txt" gives "/docs", "/docs" gives "/", and
    /// null, "/" or a path without any slash gives null.
    /// </summary>
    public static string GetParentDirectory(string path)
    {
        string retVal = null;

        if (path != null && path != "/")
        {
            int i = path.LastIndexOf('/');
            if (i == 0)
            {
                retVal = "/";
            }
            else if (i > 0)
            {
                retVal = path.Substring(0, i);
            }
        }

        return retVal;
    }

    /// <summary>
    /// Lists every entry (page 0, count -1), keeping folders for NoFilter or Folders and files for
    /// NoFilter or Files. result always carries the server's answer; on an error or a non-table
    /// result the list is empty. It goes through GetServer, which doesn't cache, so each call looks
    /// the server up again.
    /// </summary>
    public static IEnumerable SelectDirectoryContent(SRTPage page, ListFilter filter, string location, out ServerAPIResult result)
    {
        List<FileElement> retVal = new List<FileElement>();

        FileSystem fs = page.GetServer().CreateFileSystem();
        result = fs.List(page.SRTSession, location, 0, -1);

        DataTable dataTable = result.Result as DataTable;

        if ((result.ErrorCode == 0) && (dataTable != null))
        {
            for (int i = 0; i < dataTable.Count; i++)
            {
                DataRecord record = dataTable[i];

                bool isFolder = ((int)record["Attributes"] & FileElement.FolderAttribute) == FileElement.FolderAttribute;

                if (isFolder)
                {
                    if ((filter == ListFilter.NoFilter) || (filter == ListFilter.Folders))
                    {
                        retVal.Add(new FileElement(record, location));
                    }
                }
                else
                {
                    if (filter != ListFilter.Folders) 
                    {
                        retVal.Add(new FileElement(record, location));
                    }
                }
            }
        }

        return retVal;
    }

    /// <summary>
    /// Same listing and filtering without a page, so no session validation or redirect takes place;
    /// the caller supplies the file system and the cookie.
    /// </summary>
    public static IEnumerable SelectDirectoryContent(FileSystem fs, string session, ListFilter filter, string location, out ServerAPIResult result)
    {
        List<FileElement> retVal = new List<FileElement>();

        result = fs.List(session, location, 0, -1);

        DataTable dataTable = result.Result as DataTable;

        if ((result.ErrorCode == 0) && (dataTable != null))
        {
            for (int i = 0; i < dataTable.Count; i++)
            {
                DataRecord record = dataTable[i];
                bool isFolder = ((int)record["Attributes"] & FileElement.FolderAttribute) == FileElement.FolderAttribute;

                if (isFolder)
                {
                    if ((filter == ListFilter.NoFilter) || (filter == ListFilter.Folders))
                    {
                        retVal.Add(new FileElement(record, location));
                    }
                }
                else
                {
                    if (filter != ListFilter.Folders)
                    {
                        retVal.Add(new FileElement(record, location));
                    }
                }
            }
        }

        return retVal;
    }
}
