using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Privemex.Framework
{
  public class IdeaIni : IDisposable
  {
    #region ------------- Windows Only methods -------------
    [DllImport("kernel32")]
    private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

    [DllImport("kernel32")]
    private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
    #endregion

    private string fileName;
    private bool isDisposed = false;

    /// <summary>
    /// Common settings utility class fro settings.ini files
    /// Static methods that read and write setings and returning lastname used (liek last file opened)
    /// Static methods that deal with recent names, call the addon function, MyRecentNames here
    /// Non static public methods that read and writesetings to the ini file
    /// Non static do not have refer to a recent list of the used setting name, it finds it in settingsFile 
    /// </summary>
    /// <param name="IniFileName"></param>
    public IdeaIni(string IniFileName)
    {
      if (!File.Exists(IniFileName))
      {
        if (!new List<string> { "XDesProc", "WpfSurface" }.Contains(Engines.GetApplicationName))          //<-- Bcz this libraryis called with an incorrect exe path and does not contain the microsoft vjs
          MessageBox.Show("Ini file: [" + IniFileName + "]\ndoes not exist", IniFileName);
      }
      this.fileName = IniFileName;
    }

    #region ------------- Windows only Methods -------------

    public string ReadSetting(string section, string key, string defaultValue = "")
    { return this.ReadSetting(section, key, defaultValue, true); }

    public string ReadSetting(string section, string key, string defaultValue, bool NotFoundCreateDefault)
    {
      var sb = new StringBuilder(255);
      var i = GetPrivateProfileString(section, key, "", sb, 255, fileName);

      // get the default value from the file, and store it if needed 
      if (i == 0)                                                                                     //<--  if it was not possible to read the value write the default - ini files have no type-checking or row defeintions
      {
        if (NotFoundCreateDefault) WriteSetting(section, key, defaultValue);                //<-- only if the caller wants to create default
        return defaultValue;
      }
      else
        return sb.ToString();
    }

    /// <summary>
    /// Read a boolean value found in the ini file
    /// </summary>
    /// <param name="sectionName">Ini file's section name</param>
    /// <param name="itemName">Key name</param>
    /// <param name="defaultValue">Default value to return if the key is not found</param>
    /// <returns>Value of the key or, if not found, defaultValue</returns>
    public bool ReadSetting(string sectionName, string itemName, bool defaultValue)
    {
      return bool.Parse(ReadSetting(sectionName, itemName, Convert.ToString(defaultValue)));
    }

    /// <summary>
    /// Reads an integer, if the key is not found returns default value and stores it in the ini file
    /// </summary>
    /// <param name="sectionName">Section name</param>
    /// <param name="itemName">Key name</param>
    /// <param name="defaultValue">Default value</param>
    /// <returns> Value found in Section\key otherwuise defaultValue</returns>
    public int ReadSetting(string sectionName, string itemName, int defaultValue)
    {
      return int.Parse(ReadSetting(sectionName, itemName, Convert.ToString(defaultValue)));
    }

    /// <summary>
    /// Reads a Decimal value (as in double) from the specified section's key value pair
    /// If the value is not found, stores the defaultValue in the ini file
    /// </summary>
    /// <param name="sectionName">Ini file's section name</param>
    /// <param name="itemName">Key name</param>
    /// <param name="defaultValue">The default value to return if the key is not found</param>
    /// <returns></returns>
    public double ReadSetting(string sectionName, string itemName, double defaultValue)
    {
      return double.Parse(ReadSetting(sectionName, itemName, Convert.ToString(defaultValue)));
    }

    public void WriteSetting(string Section, string Key, string Value)
    {
      WritePrivateProfileString(Section, Key, Value, fileName);
    }

    public void WriteSetting(string sectionName, string itemName, bool value)
    {
      WriteSetting(sectionName, itemName, Convert.ToString(value));
    }

    public void WriteSetting(string sectionName, string itemName, int value)
    {

      WriteSetting(sectionName, itemName, Convert.ToString(value));
    }

    public void WriteSetting(string sectionName, string itemName, double value)
    {
      WriteSetting(sectionName, itemName, Convert.ToString(value));
    }

    #endregion

    #region ------------- dDipose pattern implementation -------------

    ~IdeaIni() { Dispose(false); }

    #region IDisposable Members

    void IDisposable.Dispose()
    {

      // Dispose of unmanaged resources.
      Dispose(true);

      // This object will be cleaned up by the Dispose method.
      // Therefore, you should call GC.SupressFinalize to
      // take this object off the finalization queue
      // and prevent finalization code for this object
      // from executing a second time.
      GC.SuppressFinalize(this);

    }

    protected virtual void Dispose(bool disposing)
    {
      isDisposed = true;
    }
    #endregion

    #endregion

  }
}
