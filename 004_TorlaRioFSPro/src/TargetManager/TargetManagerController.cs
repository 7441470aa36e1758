/*
 * Loads and saves TargetManagerSettings as XML in a file under the local application data folder,
 * in TorlaRio\FS Pro 6, named by Constants.TargetManagerSettingsName. Loading never throws: a
 * missing file, or any error while finding, reading or deserializing it, returns fresh defaults.
 * The popup flag is then shown.
 */
using TorlaRio.Core;
using System.IO;
using System.Xml.Serialization;

namespace TorlaRio.FSPro.TargetManager
{
  public class TargetManagerController
  {
    public TargetManagerSettings GetTargetManagerSettings()
    {
      try
      {
        string settingsPath = this.TargetManagerSettingsPath;
        if (!File.Exists(settingsPath))
          return new TargetManagerSettings();
        XmlSerializer xmlSerializer = new XmlSerializer(typeof (TargetManagerSettings));
        using (FileStream fileStream = new FileStream(settingsPath , FileMode.Open))
          return (TargetManagerSettings) xmlSerializer.Deserialize(fileStream);
      }
      catch
      {
        return new TargetManagerSettings();
      }
    }

    public void SetTargetManagerSettings(TargetManagerSettings targetManagerSettings)
    {
      string settingsPath = this.TargetManagerSettingsPath;
      // Saving is not wrapped in a try, so I/O and serialization errors reach the caller.
      XmlSerializer xmlSerializer = new XmlSerializer(typeof (TargetManagerSettings));
      using (FileStream fileStream = new FileStream(settingsPath , FileMode.OpenOrCreate))
        xmlSerializer.Serialize(fileStream , targetManagerSettings);
    }

    private string TargetManagerSettingsPath
    {
      get
      {
        string folderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
        string path2 = Path.Combine(folderPath , "TorlaRio" , "FS Pro 6");
        return Path.Combine(path2 , Constants.TargetManagerSettingsName);
      }
    }
  }
}
