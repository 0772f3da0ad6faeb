/*
 * Display model for one file or folder, built either from a local FileSystemInfo or from a
 * DataRecord with Name, LastModified, Attributes and, for files, FileSize. Each constructor sets
 * Type to "File" or "Folder" and formats the modified time with the current culture. The record
 * constructors derive the size text through ByteSize; the FileSystemInfo one writes it directly
 * and leaves ByteSize at 0. Behavior is a bit mask that starts with every action bit and gains
 * folderBehavior for folders.
 */
using System.Web;
using System.IO;
using System;

using SRT.Titan.Interop;

public class FileElement 
{
    public FileElement(FileSystemInfo fsi)
    {
        // Folders get no size text, so Size stays null.
        if ((fsi.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
        {
            Type = "Folder";
            _behaviors |= folderBehavior;
        }
        else
        {
            FileInfo fi = fsi as FileInfo;
            if (fi != null)
            {
                // We're ignoring 1/2 k files here
                if (fi.Length < 1024)
                {
                    Size = fi.Length + " Bytes";
                }
                else
                {
                    // Integer division: 1536 bytes shows as "1 KBytes".
                    Size = (fi.Length / 1024) + " KBytes";
                }

                Type = "File";
            }
        }

        Name = fsi.Name;
        Modified = fsi.LastWriteTime.ToString();
    }

    public FileElement(DataRecord dr)
    {
        Name = (string)dr["Name"];
        // LastModified must be a boxed double and Attributes a boxed int, as TestFileSystem
        // produces them; another type or a missing value makes the unboxing throw.
        DateTime lastmod = DateTime.FromOADate((double)dr["LastModified"]);
        Modified = lastmod.ToString();
        _attributes = (int)dr["Attributes"];

        // FolderAttribute 0x10 is the same bit as FileAttributes.Directory.
        if ((_attributes & FileElement.FolderAttribute) == FileElement.FolderAttribute)
        {
            Type = "Folder";
            _behaviors |= folderBehavior;
        }
        else
        {
            Type = "File";
            ByteSize = (int)dr["FileSize"];
        }
    }

    public FileElement(DataRecord dr, string location)
    {
        Name = (string)dr["Name"];
        DateTime lastmod = DateTime.FromOADate((double)dr["LastModified"]);
        Modified = lastmod.ToString();
        _attributes = (int)dr["Attributes"];

        if ((_attributes & FileElement.FolderAttribute) == FileElement.FolderAttribute)
        {
            Type = "Folder";
            _behaviors |= folderBehavior;
        }
        else
        {
            Type = "File";
            ByteSize = (int)dr["FileSize"];
        }

        // Joins location and Name with one slash: "/docs" or "/docs/" with "a.txt" gives
        // "/docs/a.txt", and "/" gives "/a.txt".
        if (!location.EndsWith("/"))
        {
            location += "/";
        }

        Path = location + Name;
    }

    #region Properties

    public int ByteSize
    {
        get
        {
            return _byteSize;
        }
        // Also sets the size text: 500 gives "500 Bytes", 2048 gives "2 KBytes", and 2,000,000
        // gives 1953 KB, shown with the culture's group separator as "1,953 KBytes".
        set
        {
            _byteSize = value;
            if (_byteSize < 1024)
            {
                _displaySize = _byteSize + " Bytes";
            }
            else
            {
                long kb = _byteSize / 1024;
                if (kb < 1000)
                {
                    _displaySize = string.Format("{0:0} KBytes", kb);
                }
                else
                {
                    _displaySize = string.Format("{0:0,0} KBytes", kb);
                }
            }
        }
    }

    public int Behavior
    {
        get
        {
            return _behaviors;
        }
    }

    public string Path
    {
        get
        {
            return _path;
        }
        set
        {
            _path = value;
        }
    }

    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            _name = value;
        }
    }

    public string Type
    {
        get
        {
            return _type;
        }
        set
        {
            _type = value;
        }
    }

    public string Size
    {
        get
        {
            return _displaySize;
        }
        set
        {
            _displaySize = value;
        }
    }

    public string Modified
    {
        get
        {
            return _modified;
        }
        set
        {
            _modified = value;
        }
    }

    #endregion //Properties

    public const int FolderAttribute = 0x10;

    public const int folderBehavior = 0x01;
    public const int addBehavior = 0x02;
    public const int deleteBehavior = 0x04;
    public const int listBehavior = 0x08;
    public const int downloadBehavior = 0x10;
    public const int uploadBehavior = 0x20;
    public const int renameBehavior = 0x40;
    public const int moveBehavior = 0x80;

    string _name;
    string _type;
    string _path;
    string _displaySize;
    string _modified;
    int _attributes;
    int _byteSize;
    /// <summary>
    /// Sums to 0xFE, every action bit except folderBehavior; folders become 0xFF.
    /// </summary>
    int _behaviors = addBehavior | deleteBehavior | listBehavior | downloadBehavior | uploadBehavior |
        renameBehavior | moveBehavior;
}
