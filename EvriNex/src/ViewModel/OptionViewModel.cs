/*
 * Backs an options screen whose properties raise change notifications for data binding. OptionLoad
 * reads each value from an XmlSettings instance and keeps that instance. OptionSave writes the
 * same keys back through it. The constructor builds two parallel language lists, and their shared
 * index drives App.CultureName. RegistryCheck registers the program's file associations under
 * HKEY_CLASSES_ROOT and the 32-bit HKEY_LOCAL_MACHINE view when the process runs as administrator;
 * otherwise it only checks those keys and offers to relaunch the program elevated.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using System.Windows;
using BrariRel.Contents;
using BrariRel.Data;
using EvriNex.Model;


namespace EvriNex.ViewModel
{
    /// <summary>
    /// Option screen state. OptionLoad must run before OptionSave, because saving writes through
    /// the XmlSettings instance that OptionLoad stores.
    /// </summary>
    class OptionViewModel : ViewModelBase
	{
		/// <summary>
		/// Every setter below raises its notification on each assignment, even when the value is
		/// unchanged, so OptionLoad notifies bound controls once per property.
		/// </summary>
		bool _startupdate = false;
		bool _viewfit = false;
		bool _seekview = false;
		/// <summary>
		/// Mouse01Index to Mouse05Index map in order to MOUSEELEM_LEFTS, MOUSEELEM_LEFTD,
		/// MOUSEELEM_WHEEL, MOUSEELEM_4TH and MOUSEELEM_5TH under OPTELEM_MOUSE, and are stored as
		/// decimal strings.
		/// </summary>
		int _mouse01index = 0;
		int _mouse02index = 0;
		int _mouse03index = 0;
		int _mouse04index = 0;
		int _mouse05index = 0;

		public bool StartUpdate
		{
			set
			{
				_startupdate = value;
				RaisePropertyChanged("StartUpdate");
			}
			get
			{
				return _startupdate;
			}
		}

		public bool ViewFit
		{
			set
			{
				_viewfit = value;
				RaisePropertyChanged("ViewFit");
			}
			get
			{
				return _viewfit;
			}
		}

		public bool SeekView
		{
			set
			{
				_seekview = value;
				RaisePropertyChanged("SeekView");
			}
			get
			{
				return _seekview;
			}
		}

		public int Mouse01Index
		{
			set
			{
				_mouse01index = value;
				RaisePropertyChanged("Mouse01Index");
			}
			get
			{
				return _mouse01index;
			}
		}

		public int Mouse02Index
		{
			set
			{
				_mouse02index = value;
				RaisePropertyChanged("Mouse02Index");
			}
			get
			{
				return _mouse02index;
			}
		}

		public int Mouse03Index
		{
			set
			{
				_mouse03index = value;
				RaisePropertyChanged("Mouse03Index");
			}
			get
			{
				return _mouse03index;
			}
		}

		public int Mouse04Index
		{
			set
			{
				_mouse04index = value;
				RaisePropertyChanged("Mouse04Index");
			}
			get
			{
				return _mouse04index;
			}
		}

		public int Mouse05Index
		{
			set
			{
				_mouse05index = value;
				RaisePropertyChanged("Mouse05Index");
			}
			get
			{
				return _mouse05index;
			}
		}

		/// <summary>
		/// Copied once from App.Supervisor in the constructor and never notified, so later changes
		/// to App.Supervisor do not reach the view.
		/// </summary>
		public bool IsSystemView { get; private set; }

		/// <summary>
		/// Display text for the language choice; entry i always describes the culture name at
		/// langnameList[i], so both lists must be appended together.
		/// </summary>
		public List<string> LanguageCollection { get; set; }

		private int _languageIndex = 0;

		public int LanguageIndex
		{
			set
			{
				_languageIndex = value;
				RaisePropertyChanged("LanguageIndex");

				// value must be a valid index into langnameList or this throws
				// ArgumentOutOfRangeException; the culture switches here, immediately, not on
				// OptionSave.
				if (App.CultureName != langnameList[value])
					App.CultureName = langnameList[value];
			}
			get
			{
				return _languageIndex;
			}
		}
		List<string> langnameList;

		XmlSettings tbp_settings;

		public OptionViewModel()
		{
			LanguageCollection = new List<string>();

			IsSystemView = App.Supervisor;

			// GetlanguageData assigns LanguageIndex, so App.CultureName may already change while
			// the view model is being built.
			GetlanguageData();
		}


		// 언어 리스트 가져오기..
		private void GetlanguageData()
		{
			// Index 0 is always en-US, which keeps the fallback index 0 valid even when no
			// language files are found.
			langnameList = new List<string>();

			langnameList.Add(@"en-US");
			LanguageCollection.Add(string.Format("Default ({0})", langnameList[0]));

			try
			{
				// If the language list cannot be read at all, the outer catch leaves only the
				// default entry.
				foreach (string langfile in SettingManager.GetLanguageList())
				{
					string cultureName = Path.GetFileNameWithoutExtension(langfile);

					try
					{
						// For a file named fr-FR, NativeName "français (France)" is cut to
						// "français" and shown as "français (fr-FR)"; an unknown culture name
						// throws and the catch below still adds the raw name, keeping both lists
						// aligned.
						string nativeName = CultureInfo.GetCultureInfo(cultureName).NativeName.Split(' ')[0];
						langnameList.Add(cultureName);
						LanguageCollection.Add(string.Format("{0} ({1})", nativeName, cultureName));
					}
					catch (Exception)
					{
						langnameList.Add(cultureName);
						LanguageCollection.Add(cultureName);
					}
				}
			}
			catch (Exception)
			{
			}

			bool LanguageFind = false;

			string languageName = App.CultureName;

			for (int i = 0; i < langnameList.Count; i++)
			{
				// Matching is by substring and the first hit wins: with App.CultureName "en",
				// "en-US" at index 0 matches, and the LanguageIndex setter then rewrites
				// App.CultureName to "en-US".
				if (langnameList[i].Contains(languageName))
				{
					LanguageIndex = i;
					LanguageFind = true;
					break;
				}
			}

			// No match selects the default, which sets App.CultureName to en-US.
			if (LanguageFind == false)
				LanguageIndex = 0;
		}

		public void OptionLoad(XmlSettings _settings)
		{
			tbp_settings = _settings;

			// StartUpdate defaults to "True" when the key is absent; the others fall back to the
			// current property values, false or 0 on a fresh instance. Convert.ToBoolean accepts
			// "True"/"False" in any case and Convert.ToInt32 needs an integer string; other stored
			// text throws FormatException out of OptionLoad.
			StartUpdate = Convert.ToBoolean(tbp_settings.GetSetting(SettingData.MAINELEM_PLAYER, SettingData.PLAYELEM_UPDATE, true.ToString()));
			ViewFit = Convert.ToBoolean(tbp_settings.GetSetting(SettingData.OPTELEM_VIEW, SettingData.VIEWELEM_BGFIT, ViewFit.ToString()));
			SeekView = Convert.ToBoolean(tbp_settings.GetSetting(SettingData.OPTELEM_VIEW, SettingData.VIEWELEM_SEEK, SeekView.ToString()));
			Mouse01Index = Convert.ToInt32(tbp_settings.GetSetting(SettingData.OPTELEM_MOUSE, SettingData.MOUSEELEM_LEFTS, Mouse01Index.ToString()));
			Mouse02Index = Convert.ToInt32(tbp_settings.GetSetting(SettingData.OPTELEM_MOUSE, SettingData.MOUSEELEM_LEFTD, Mouse02Index.ToString()));
			Mouse03Index = Convert.ToInt32(tbp_settings.GetSetting(SettingData.OPTELEM_MOUSE, SettingData.MOUSEELEM_WHEEL, Mouse03Index.ToString()));
			Mouse04Index = Convert.ToInt32(tbp_settings.GetSetting(SettingData.OPTELEM_MOUSE, SettingData.MOUSEELEM_4TH, Mouse04Index.ToString()));
			Mouse05Index = Convert.ToInt32(tbp_settings.GetSetting(SettingData.OPTELEM_MOUSE, SettingData.MOUSEELEM_5TH, Mouse05Index.ToString()));
		}

		public void OptionSave()
		{
			// Values are written with bool and int ToString, the same forms OptionLoad parses
			// back.
			tbp_settings.SetSetting(SettingData.MAINELEM_PLAYER, SettingData.PLAYELEM_UPDATE, StartUpdate.ToString());
			tbp_settings.SetSetting(SettingData.OPTELEM_VIEW, SettingData.VIEWELEM_BGFIT, ViewFit.ToString());
			tbp_settings.SetSetting(SettingData.OPTELEM_VIEW, SettingData.VIEWELEM_SEEK, SeekView.ToString());
			tbp_settings.SetSetting(SettingData.OPTELEM_MOUSE, SettingData.MOUSEELEM_LEFTS, Mouse01Index.ToString());
			tbp_settings.SetSetting(SettingData.OPTELEM_MOUSE, SettingData.MOUSEELEM_LEFTD, Mouse02Index.ToString());
			tbp_settings.SetSetting(SettingData.OPTELEM_MOUSE, SettingData.MOUSEELEM_WHEEL, Mouse03Index.ToString());
			tbp_settings.SetSetting(SettingData.OPTELEM_MOUSE, SettingData.MOUSEELEM_4TH, Mouse04Index.ToString());
			tbp_settings.SetSetting(SettingData.OPTELEM_MOUSE, SettingData.MOUSEELEM_5TH, Mouse05Index.ToString());

			// SettingsSave runs once, after all eight values are set.
			tbp_settings.SettingsSave();
		}

		/// <summary>
		/// As administrator, returns true once ClassRoot and LocalMachine both finish, false on any
		/// exception. Otherwise returns true only when both checks pass; in every other case it
		/// returns false, even after the user accepts the prompt and an elevated copy starts. Owner
		/// is only passed on to RunElevated.
		/// </summary>
		public bool RegistryCheck(Window Owner = null)
		{
			if (IsAdministrator() == true)
			{
				try
				{
					// ClassRoot runs first; if it throws, LocalMachine is skipped and the result
					// is false.
					ClassRoot();
					LocalMachine();

					return true;
				}
				catch (Exception)
				{
					return false;
				}
			}
			else
			{
				try
				{
					// A missing key counts as not associated, so the elevated relaunch is offered.
					if (ClassRoot_Check() == true && LocalMachine_Check() == true)
					{
						return true;
					}
					else
					{
						// The "dadmin" resource string is the question text; declining leaves the
						// registry untouched.
						if (tbpMessage.ShowQuestion(Application.Current.TryFindResource("dadmin") as string, ""))
						{
							RunElevated(Owner);
						}
						return false;
					}
				}
				catch (Exception)
				{
					return false;
				}
			}
		}

		bool IsAdministrator()
		{
			// Checks the current token, so in a non-elevated process under UAC this is false even
			// for a member of Administrators.
			return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
		}

		/// <summary>
		/// Checks presence only: each default value must exist, but its content is not compared
		/// with what ClassRoot writes.
		/// </summary>
		bool ClassRoot_Check()
		{
			using (RegistryKey ClassesRootKey = Registry.ClassesRoot)
			{
				using (RegistryKey TBP_ClassesKey = ClassesRootKey.OpenSubKey(@"EvriNex"))
				{
					if (TBP_ClassesKey?.GetValue(null) == null)
						return false;

					using (RegistryKey Default_IconKey = TBP_ClassesKey.OpenSubKey(@"DefaultIcon"))
					{
						if (Default_IconKey?.GetValue(null) == null)
							return false;
					}
					using (RegistryKey OpenKey = TBP_ClassesKey.OpenSubKey(@"Shell\Open\Command"))
					{
						if (OpenKey?.GetValue(null) == null)
							return false;
					}
				}

				// Every extension in both lists needs a key with a default value; the first
				// missing one returns false.
				foreach (string extension in FileCommons.TB_REGISTEXTENSIONS)
				{
					using (RegistryKey ExtensionKey = ClassesRootKey.OpenSubKey(extension))
					{
						if (ExtensionKey == null)
							return false;

						if (ExtensionKey.GetValue(null) == null)
							return false;
					}
				}

				foreach (string extension in TBCCommons.TBC_EXTENSIONS)
				{
					using (RegistryKey ExtensionKey = ClassesRootKey.OpenSubKey(extension))
					{
						if (ExtensionKey == null)
							return false;

						if (ExtensionKey.GetValue(null) == null)
							return false;
					}
				}
			}

			return true;
		}

		bool LocalMachine_Check()
		{
			// Uses the 32-bit view, like LocalMachine, so on 64-bit Windows both read and write
			// the WOW6432Node-redirected SOFTWARE keys.
			using (RegistryKey LocalMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				using (RegistryKey SoftwareKey = LocalMachineKey.OpenSubKey(@"SOFTWARE"))
				{
					using (RegistryKey RegisteredApplications = SoftwareKey.OpenSubKey(@"RegisteredApplications"))
					{
						// A missing key or value makes the null-conditional call yield null and
						// the check fail.
						if (RegisteredApplications?.GetValue("EvriNex", null) == null)
							return false;
					}

					using (RegistryKey RALBEVIOKey = SoftwareKey.OpenSubKey(@"RALBEVIO\EvriNex"))
					{
						if (RALBEVIOKey?.GetValue("LocalizedString", null) == null)
							return false;
						using (RegistryKey CapabilitiesKey = RALBEVIOKey.OpenSubKey(@"Capabilities"))
						{
							if (CapabilitiesKey?.GetValue("ApplicationDescription", null) == null)
								return false;

							if (CapabilitiesKey.GetValue("ApplicationName", null) == null)
								return false;

							// Each extension must be a named value under FileAssociations; a
							// missing FileAssociations key makes the first lookup null and returns
							// false.
							using (RegistryKey FileAssociations = CapabilitiesKey.OpenSubKey(@"FileAssociations"))
							{
								foreach (string extension in FileCommons.TB_REGISTEXTENSIONS)
								{
									if (FileAssociations?.GetValue(extension, null) == null)
										return false;
								}

								foreach (string extension in TBCCommons.TBC_EXTENSIONS)
								{
									if (FileAssociations?.GetValue(extension, null) == null)
										return false;
								}
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Creates keys as needed. The title and extension defaults are rewritten whenever they
		/// differ, while DefaultIcon and the open command are written only when absent, so existing
		/// ones are kept. A non-string existing value makes the string cast throw
		/// InvalidCastException, which RegistryCheck turns into false.
		/// </summary>
		void ClassRoot()
		{
			using (RegistryKey ClassesRootKey = Registry.ClassesRoot)
			{
				using (RegistryKey TBP_ClassesKey = ClassesRootKey.CreateSubKey(@"EvriNex"))
				{
					object TBP_ClassesKey_Value = TBP_ClassesKey.GetValue(null);

					string regtitle = Application.Current.TryFindResource("regtitle") as string;

					if (TBP_ClassesKey_Value == null || (string)TBP_ClassesKey_Value != regtitle)
						TBP_ClassesKey.SetValue(null, regtitle, RegistryValueKind.String);

					using (RegistryKey Default_IconKey = TBP_ClassesKey.CreateSubKey(@"DefaultIcon"))
					{
						if (Default_IconKey.GetValue(null) == null)
						{
							// GetCommandLineArgs()[0] is the path the process was started with;
							// ",0" selects the first icon resource in that file.
							Default_IconKey.SetValue(null, Environment.GetCommandLineArgs()[0] + ",0", RegistryValueKind.String);
						}
					}
					using (RegistryKey OpenKey = TBP_ClassesKey.CreateSubKey(@"Shell\Open\Command"))
					{
						if (OpenKey.GetValue(null) == null)
						{
							// The shell replaces the quoted %1 with the opened file's path; the
							// quotes keep paths containing spaces as one argument.
							OpenKey.SetValue(null, "\"" + Environment.GetCommandLineArgs()[0] + "\" \"%1\"", RegistryValueKind.String);
						}
					}
				}

				foreach (string extension in FileCommons.TB_REGISTEXTENSIONS)
				{
					using (RegistryKey ExtensionKey = ClassesRootKey.CreateSubKey(extension))
					{
						object ExtensionKey_Value = ExtensionKey.GetValue(null);

						// Each extension's default value names the EvriNex key above as its
						// handler.
						if (ExtensionKey_Value == null || (string)ExtensionKey_Value != "EvriNex")
							ExtensionKey.SetValue(null, "EvriNex", RegistryValueKind.String);
					}
				}

				foreach (string extension in TBCCommons.TBC_EXTENSIONS)
				{
					using (RegistryKey ExtensionKey = ClassesRootKey.CreateSubKey(extension))
					{
						object ExtensionKey_Value = ExtensionKey.GetValue(null);

						if (ExtensionKey_Value == null || (string)ExtensionKey_Value != "EvriNex")
							ExtensionKey.SetValue(null, "EvriNex", RegistryValueKind.String);
					}
				}
			}
		}

		void LocalMachine()
		{
			using (RegistryKey LocalMachineKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			{
				// SOFTWARE and RegisteredApplications are opened for writing, not created, so they
				// must already exist; RALBEVIO\EvriNex and its subkeys are created when missing.
				using (RegistryKey SoftwareKey = LocalMachineKey.OpenSubKey(@"SOFTWARE", true))
				{
					using (RegistryKey RegisteredApplications = SoftwareKey.OpenSubKey(@"RegisteredApplications", true))
					{
						object RegisteredApplications_Value = RegisteredApplications.GetValue("EvriNex", null);

						// The value is the HKLM-relative path of the Capabilities key filled in
						// below.
						if (RegisteredApplications_Value == null || (string)RegisteredApplications_Value != @"SOFTWARE\RALBEVIO\EvriNex\Capabilities")
							RegisteredApplications.SetValue("EvriNex", @"SOFTWARE\RALBEVIO\EvriNex\Capabilities", RegistryValueKind.String);
					}

					using (RegistryKey RALBEVIOKey = SoftwareKey.CreateSubKey(@"RALBEVIO\EvriNex"))
					{
						// LocalizedString is written only when absent, while
						// ApplicationDescription and ApplicationName follow the current resource
						// strings.
						if (RALBEVIOKey.GetValue("LocalizedString", null) == null)
						{
							RALBEVIOKey.SetValue("LocalizedString", @"EvriNex", RegistryValueKind.String);
						}

						using (RegistryKey CapabilitiesKey = RALBEVIOKey.CreateSubKey(@"Capabilities"))
						{
							object CapabilitiesKey_Value = CapabilitiesKey.GetValue("ApplicationDescription", null);

							string regdesc = Application.Current.TryFindResource("regdesc") as string;

							if (CapabilitiesKey_Value == null || (string)CapabilitiesKey_Value != regdesc)
								CapabilitiesKey.SetValue("ApplicationDescription", regdesc, RegistryValueKind.String);

							CapabilitiesKey_Value = CapabilitiesKey.GetValue("ApplicationName", null);

							string title = Application.Current.TryFindResource("title") as string;

							if (CapabilitiesKey_Value == null || (string)CapabilitiesKey_Value != title)
								CapabilitiesKey.SetValue("ApplicationName", title, RegistryValueKind.String);

							using (RegistryKey FileAssociations = CapabilitiesKey.CreateSubKey(@"FileAssociations"))
							{
								// Each extension maps to "EvriNex", the key that ClassRoot
								// creates.
								foreach (string extension in FileCommons.TB_REGISTEXTENSIONS)
								{
									object FileAssociations_Value = FileAssociations.GetValue(extension, null);

									if (FileAssociations_Value == null || (string)FileAssociations_Value != "EvriNex")
										FileAssociations.SetValue(extension, "EvriNex", RegistryValueKind.String);
								}

								foreach (string extension in TBCCommons.TBC_EXTENSIONS)
								{
									object FileAssociations_Value = FileAssociations.GetValue(extension, null);

									if (FileAssociations_Value == null || (string)FileAssociations_Value != "EvriNex")
										FileAssociations.SetValue(extension, "EvriNex", RegistryValueKind.String);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Relaunches the program with SettingData.AdminOption as its argument. UseShellExecute
		/// must be true for the "runas" verb to raise the elevation prompt; declining it throws
		/// Win32Exception and gives false. With waitExit false, as RegistryCheck calls it, this
		/// returns as soon as the process starts.
		/// </summary>
		bool RunElevated(Window Owner = null, bool waitExit = false)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo();
			startInfo.FileName = Environment.GetCommandLineArgs()[0];

			startInfo.UseShellExecute = true;
			startInfo.Verb = "runas"; // indicates to elevate privileges
			startInfo.Arguments = SettingData.AdminOption;
			try
			{
				using (Process p = Process.Start(startInfo))
				{
					if (waitExit)
						p.WaitForExit();
				}
			}
			catch (Win32Exception)
			{
				// cancelled by user
				return false;
			}

			// Only if its successful in elevating
			return true;
		}
	}
}
