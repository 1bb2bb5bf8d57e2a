using log4net;
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.IO;
using Autodesk.Revit.DB;
using RVT2LMV.RvtExtractorUtils;

namespace RVT2LMV
{
  public class SysTextureMgr
  {
    private const string MatLibRegKey = "LibraryPaths";

    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SysTextureMgr));

    private static SysTextureMgr s_inst;
    /// <summary>
    /// Stays null when the registry key is absent, and then IsSystemTextureFile returns false for
    /// every input.
    /// </summary>
    private string _systemTexturePath;
    /// <summary>
    /// Each entry ends in a separator so that a bare file name can be appended directly.
    /// </summary>
    private IList<string> _customTexturePaths;
    private string _rvtDir;

    public static SysTextureMgr Instance()
    {
      if (null == s_inst)
      {
        s_inst = new SysTextureMgr();
      }

      return s_inst;
    }

    // The texture library folder from the registry that short matches are relative to.
    internal string SystemTexturePath => _systemTexturePath;

    /// <summary>
    /// The result is marshaled as a one-byte boolean, and textureFile is written only when true is
    /// returned.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public bool IsSystemTextureFile(string strValue, string libVersion, ref string textureFile)
    {
      try
      {
        if (string.IsNullOrEmpty(_systemTexturePath))
          return false;

        var tempValue = strValue.Split('|');
        List<string> paramInfo = new List<string>(tempValue);
        if (0 == paramInfo.Count)
          return false;

        // Only the text before the first '|' is treated as the file path, with forward slashes
        // turned into backslashes so the last-backslash search finds the name. For
        // "Tex/Wood/oak.png|x" the short name is "oak.png", and a value with no separator keeps
        // its whole text because LastIndexOf returns -1.
        paramInfo[0] = paramInfo[0].Replace('/', '\\');

        var shortFileName = paramInfo[0].Substring(paramInfo[0].LastIndexOf('\\') + 1);

        // Subfolders 3, 2 and 1 are probed in that order and the first hit wins; a hit yields a
        // path relative to the library folder rather than a full one.
        var shortPath = $"{_systemTexturePath}3\\Mats\\{shortFileName}";
        var shortPath2 = $"{_systemTexturePath}2\\Mats\\{shortFileName}";
        var shortPath1 = $"{_systemTexturePath}1\\Mats\\{shortFileName}";

        // Drops the last two backslash segments, so "C:\Lib\Textures\" gives "C:\Lib\Textures" and
        // then "C:\Lib". With fewer than two backslashes Substring receives -1 and throws, which
        // the catch turns into false.
        var longPath = _systemTexturePath.Substring(0, _systemTexturePath.LastIndexOf('\\'));
        longPath = longPath.Substring(0, longPath.LastIndexOf('\\'));
        // Unlike the short paths, this appends the whole original value, including any '|' part.
        var longPath2 = longPath + "\\" + libVersion + "\\assetlibrary_base.fbm\\" + strValue;

        if (File.Exists(shortPath))
        {
          textureFile = "3\\Mats\\" + shortFileName;
        }
        else if (File.Exists(shortPath2))
        {
          textureFile = "2\\Mats\\" + shortFileName;
        }
        else if (File.Exists(shortPath1))
        {
          textureFile = "1\\Mats\\" + shortFileName;
        }
        else if (File.Exists(longPath2))
        {
          textureFile = longPath2;
        }
        else
        {
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        // Any exception, such as one from a null strValue, is logged as a warning and reported as
        // not found.
        Log.Warn("Failed to validate if it's a system texture file.", ex);
        return false;
      }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public bool FileExistsAtAddtionalPath(string originalFn, ref string outFn)
    {
      // Values containing '|' are rejected outright. Otherwise only the file name is kept and
      // looked up in each extra folder in list order, and the first existing file wins.
      if (originalFn.Contains("|"))
        return false;

      var fileName = Path.GetFileName(originalFn);
      for (int index = 0; 0 < _customTexturePaths.Count && index < _customTexturePaths.Count; index++)
      {
        var filePath = _customTexturePaths[index] + fileName;

        if (File.Exists(filePath))
        {
          outFn = "file://" + filePath;
          return true;
        }
      }

      return false;
    }

    private string getTextureLibraryRegistryPath()
    {
      string assetLibraryTextureDataKey;

      // An 8-byte pointer means a 64-bit process, so the key is read from the Wow6432Node branch
      // where 32-bit registrations are kept.
      if (8 == IntPtr.Size)
      {
        assetLibraryTextureDataKey = @"Software\Wow6432Node";
      }
      else
      {
        assetLibraryTextureDataKey = @"Software";
      }
      assetLibraryTextureDataKey += @"\Autodesk\ADSKTextureLibrary";
      return assetLibraryTextureDataKey;
    }

    private string getMaterialLibraryRegistryPath()
    {
      string assetLibraryRootPathKey;

      if (8 == IntPtr.Size)
      {
        assetLibraryRootPathKey = @"Software\Wow6432Node";
      }
      else
      {
        assetLibraryRootPathKey = @"Software";
      }
      assetLibraryRootPathKey += @"\Autodesk\ADSKAssetLibrary\2013";
      return assetLibraryRootPathKey;
    }

    private string getDefaultOrWow6432RegistryRootPath()
    {
      if (8 == IntPtr.Size)
      {
        return @"Software\Wow6432Node";
      }

      return @"Software";
    }

    private string getMaterialLibraryRegistryKey()
    {
      return "LibraryPaths";
    }

    private string getAdditionalRenderAppPaths()
    {
      return string.Empty;
    }

    private SysTextureMgr()
    {
      // The running executable's folder is the base for the extra search folders.
      _rvtDir = Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

      // Reads the LibraryPaths value of the ADSKTextureLibrary\1 key under HKEY_LOCAL_MACHINE; a
      // missing key or a non-string value leaves the path null.
      string textureLibKey = getTextureLibraryRegistryPath() + "\\1";
      RegistryKey textureLib = Registry.LocalMachine.OpenSubKey(textureLibKey);
      if (null != textureLib)
      {
        string materialLibKey = getMaterialLibraryRegistryKey();
        string strValue = textureLib.GetValue(materialLibKey) as string;
        _systemTexturePath = strValue;
        textureLib.Close();
      }

      // With the empty string returned here, the split yields one empty entry, which Path.Combine
      // turns into the executable's folder itself.
      string commaSeparatedAdditionalRenderPaths = getAdditionalRenderAppPaths();
      if (string.IsNullOrEmpty(commaSeparatedAdditionalRenderPaths))
      {
        var separatorForMultipleAdditionalRenderPaths = new[] { '|' };
        var tempValue = commaSeparatedAdditionalRenderPaths.Split(separatorForMultipleAdditionalRenderPaths);
        List<string> additionalRenderPathsStrSplits = new List<string>(tempValue);
        _customTexturePaths = additionalRenderPathsStrSplits;

        for (int index = 0; 0 < _customTexturePaths.Count && index < _customTexturePaths.Count; index++)
        {
          _customTexturePaths[index] = Path.Combine(_rvtDir, _customTexturePaths[index]);

          // A backslash is appended unless the path already ends in '\' or '/', so "C:\App\tex"
          // becomes "C:\App\tex\".
          var innerIndex1 = _customTexturePaths[index].LastIndexOf('\\');
          var innerLength1 = (_customTexturePaths[index].Length - 1);

          var innerIndex2 = _customTexturePaths[index].LastIndexOf('/');
          var innerLength2 = (_customTexturePaths[index].Length - 1);

          if (innerIndex1 != innerLength1 && innerIndex2 != innerLength2)
          {
            _customTexturePaths[index] = _customTexturePaths[index] + '\\';
          }
        }
      }
    }
  }
}
