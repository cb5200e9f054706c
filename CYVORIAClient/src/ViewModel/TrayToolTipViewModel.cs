/*
 * Supplies the version strings shown in the tray tooltip. The client version comes from the
 * executing assembly's version. The service version is read from the file version resource of a
 * DLL in the same folder as that assembly. Both are set once, in the constructor, and each raises
 * PropertyChanged.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls.Primitives;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;
using CYVORIAClient.Model;
using CYVORIAClient.Helpers;

namespace CYVORIAClient.ViewModel
{
  public class TrayToolTipViewModel : ViewModelBase
  {
    #region const
    private const string serviceFileName = "CyvelixSyncService.dll";
    #endregion

    #region properties
    public string CYVORIAVersion { get; private set; }

    public string CYVORIAClientVersion { get; private set; }
    #endregion

    #region constructor
    public TrayToolTipViewModel()
    {
      System.Version version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
      CYVORIAClientVersion = version.ToString();
      RaisePropertyChanged("CYVORIAClientVersion");

      //dll service version
      var path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      // Joined with a backslash, the Windows separator, so the DLL must sit beside the executing
      // assembly.
      string servicePath = path + @"\" + serviceFileName;
      // When the DLL is missing, CYVORIAVersion stays null.
      if (File.Exists(servicePath))
      {
        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(servicePath);
        if (versionInfo != null)
        {
          // FileVersion is null when the DLL has no version resource, so CYVORIAVersion can still
          // stay null here.
          CYVORIAVersion = versionInfo.FileVersion;
          RaisePropertyChanged("CYVORIAVersion");
        }
      }
    }
    #endregion
  }
}
