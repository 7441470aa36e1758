/*
 * Persisted Target Manager preference; the popup flag defaults to true.
 */
using System;

namespace TorlaRio.FSPro.TargetManager
{
  [Serializable]
  public class TargetManagerSettings
  {
    public bool ShowTargetManagerPopup { get; set; }

    public TargetManagerSettings() => this.ShowTargetManagerPopup = true;
  }
}
