/*
 * Shows information about a connected device, plus lens parameters in a separate text window. On
 * load or refresh it checks the connection, clears the grid, then on a thread-pool thread reads
 * the device info and a series of named registers into a list of label and value strings. That
 * list and the device info go to a DeviceInfoControl, which is added to the grid on the UI thread.
 * Lens parameters are read synchronously on a button press and shown in a TextWindow that is
 * reused until using it throws.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using SysafenExtensions;
using Lorvedor.PluginFramework.UserControls;
using System.Threading;
using System.ComponentModel;
using Microsoft.Win32;
using LorvedorTofApiExt;
using LorvedorTofApiExt.C;
using LorvedorTofApiExt.Classes;

namespace Lorvedor.PluginHosts
{
  public partial class DeviceInfoWindow : Window
  {
    
    private LorvedorTofApi lorvedorTofApi_;
    /// <summary>
    /// Built once in the constructor and reused; it is only added to gridDic after the first
    /// successful load.
    /// </summary>
    private DeviceInfoControl deviceInfoControl_;
    
    /// <summary>
    /// Null until the lens button is first pressed; recreated whenever using the existing one
    /// throws.
    /// </summary>
    TextWindow lensParamWindow_ = null;

    public DeviceInfoWindow(
      LorvedorTofApi lorvedorTofApi
    )
    {
      InitializeComponent();

      lorvedorTofApi_ = lorvedorTofApi;
      deviceInfoControl_ = new DeviceInfoControl(true);
    } // ctor

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // Without a connection nothing is read and the grid keeps what it showed before, since the
      // Clear below is skipped.
      if (!lorvedorTofApi_.isConnected)
      {
        MessageBox.Show("Press 'Connect' first, please");
        return;
      } // if

      // Cleared before the background read, so if getDeviceInfo returns null the grid stays empty.
      gridDic.Children.Clear();

      // The device and register reads run off the UI thread, so the window is not held while they
      // take place.
      ThreadPool.QueueUserWorkItem((_) => {
        DeviceInfo deviceInfo = lorvedorTofApi_.getDeviceInfo();

        if (deviceInfo == null)
        {
          MessageBox.Show("Error reading device info", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
          return;
        } // if

        // Entries alternate: a label, then its value, e.g. "Status2" followed by the register text
        // and a field list in parentheses.
        var infosAdditional = new List<string>();

        // Each register group has its own try with an empty catch, so a failed read drops just
        // that group and the remaining groups are still tried.
        try
        {
          Register r = lorvedorTofApi_.readRegister("Status2");
          infosAdditional.Add("Status2");
          infosAdditional.Add(r + " (" + r.getAllFieldnamesNeq0() + ")");
        }
        catch { }

        try
        {
          Register r = lorvedorTofApi_.readRegister("CalibStatus");
          infosAdditional.Add("CalibStatus");
          infosAdditional.Add(r + " (" + r.getAllFieldnamesNeq0() + ")");
        }
        catch { }

        try
        {
          Register r = lorvedorTofApi_.readRegister("CalibStatus2");
          infosAdditional.Add("CalibStatus2");
          infosAdditional.Add(r + " (" + r.getAllFieldnamesNeq0() + ")");
        }
        catch { }

        try
        {
          Register r = lorvedorTofApi_.readRegister("Lim1Status");
          infosAdditional.Add("Lim1Status");
          infosAdditional.Add(r + " (" + r.getAllFieldnamesNeq0() + ")");
        }
        catch { }

        try
        {
          Register r = lorvedorTofApi_.readRegister("Lim2Status");
          infosAdditional.Add("Lim2Status");
          infosAdditional.Add(r + " (" + r.getAllFieldnamesNeq0() + ")");
        }
        catch { }


        try
        {
          Register r = lorvedorTofApi_.readRegister("PoeStatus");
          infosAdditional.Add("PoeStatus");
          infosAdditional.Add(r + " (" + r.getAllFieldnamesWithValues() + ")");
        }
        catch { }

        try
        {
          Register r = lorvedorTofApi_.readRegister("ProcessorStatus");
          infosAdditional.Add("ProcessorStatus");
          infosAdditional.Add(r + " (" + r.getAllFieldnamesWithValues() + ")");
        } catch {}

        try
        {
          // The revision comes from two registers: major from one, minor and the NonFunc field
          // from the other, joined with dots, e.g. 2, 1 and 0 give "2.1.0".
          Register r1 = lorvedorTofApi_.readRegister("DeviceRevisionMajor");
          Register r2 = lorvedorTofApi_.readRegister("DeviceRevisionMinorNonFunc");

          double value1 = r1["DeviceRevisionMajor"];
          double value2 = r2["DeviceRevisionMinor"];
          double value3 = r2["DeviceRevisionNonFunc"];

          infosAdditional.Add("Device revision");
          infosAdditional.Add(value1 + "." + value2 + "." + value3);

        } catch {}

        try
        {
          Register r1 = lorvedorTofApi_.readRegister("BuildYearMonth");
          Register r2 = lorvedorTofApi_.readRegister("BuildDayHour");
          Register r3 = lorvedorTofApi_.readRegister("BuildMinuteSecond");

          double value0 = r1["Year"];
          double value1 = r1["Month"];
          double value2 = r2["Day"];
          double value3 = r2["Hour"];
          double value4 = r3["Minute"];
          double value5 = r3["Second"];

          // DateTime throws on out-of-range parts, e.g. a month of 13 or a day of 0; the catch
          // then joins the raw numbers in the same year-month-day hour:minute:second order without
          // padding.
          try
          {
            DateTime dateTime = new DateTime(
                                  (int)value0,
                                  (int)value1,
                                  (int)value2,
                                  (int)value3,
                                  (int)value4,
                                  (int)value5);
            infosAdditional.Add("Firmware build date");
            infosAdditional.Add(dateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture));

          } catch
          {
            infosAdditional.Add("Firmware build date");
            infosAdditional.Add(value0 + "-" + value1 + "-" + value2 + " " + value3 + ":" + value4 + ":" + value5);
          } // try catch

        } catch {}

        try
        {
          Register r1 = lorvedorTofApi_.readRegister("FactoryYear");
          Register r2 = lorvedorTofApi_.readRegister("FactoryMonthDay");
          Register r3 = lorvedorTofApi_.readRegister("FactoryHourMinute");
          Register r4 = lorvedorTofApi_.readRegister("FactoryTimezone");

          double value1 = r1["Year"];
          double value2 = r2["Month"];
          double value3 = r2["Day"];
          double value4 = r3["Hour"];
          double value5 = r3["Minute"];
          double value6 = r4["Timezone"];

          try
          {
            // Seconds are fixed at 0 because only year through minute are read; the Timezone field
            // is appended in parentheses as read, not applied to the time.
            DateTime dateTime = new DateTime(
                                  (int)value1,
                                  (int)value2,
                                  (int)value3,
                                  (int)value4,
                                  (int)value5,
                                  0);
            infosAdditional.Add("Assembly date");
            infosAdditional.Add(dateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.CurrentCulture) + " (" + value6 + ")");
          }
          catch
          {
            infosAdditional.Add("Assembly date");
            infosAdditional.Add(value1 + "-" + value2 + "-" + value3 + " " + value4 + ":" + value5 + " (" + value6 + ")");
          } // try catch
        }
        catch { }


        // Shown as "v" plus three dotted numbers, e.g. 1, 4 and 2 give "v1.4.2".
        try
        {
          Register r = lorvedorTofApi_.readRegister("CpldVersion");

          double value1 = r["Major"];
          double value2 = r["Minor"];
          double value3 = r["NonFunctional"];

          infosAdditional.Add("CPLD version");
          infosAdditional.Add("v" + value1 + "." + value2 + "." + value3);

        } catch
        {
          ;
        }

        
        try
        {
          Register r1 = lorvedorTofApi_.readRegister("FactoryMacAddr_5_4");
          Register r2 = lorvedorTofApi_.readRegister("FactoryMacAddr_3_2");
          Register r3 = lorvedorTofApi_.readRegister("FactoryMacAddr_1_0");

          // Each register gives a high and a low byte, in register order from 5_4 down to 1_0;
          // each is cast to int and printed as two uppercase hex digits, e.g. 10 gives "0A", and
          // the six are joined by colons.
          double value1 = r1["HighByte"];
          double value2 = r1["LowByte"];
          double value3 = r2["HighByte"];
          double value4 = r2["LowByte"];
          double value5 = r3["HighByte"];
          double value6 = r3["LowByte"];

          infosAdditional.Add("MAC address (factory)");
          infosAdditional.Add(
                                ((int)value1).ToString("X2") + ":" +
                                ((int)value2).ToString("X2") + ":" +
                                ((int)value3).ToString("X2") + ":" +
                                ((int)value4).ToString("X2") + ":" +
                                ((int)value5).ToString("X2") + ":" +
                                ((int)value6).ToString("X2"));
        }
        catch
        {
          ;
        }

        // The control can only be touched on the UI thread, so showing it goes through the
        // Dispatcher. When two loads overlap, the second finds the control already added.
        Dispatcher.Invoke(() => {
          deviceInfoControl_.show(deviceInfo, infosAdditional);

          if (!gridDic.Children.Contains(deviceInfoControl_))
            gridDic.Children.Add(deviceInfoControl_);
        }); // Dispatcher

      }); // ThreadPool.QueueUserWorkItem
    } // Window_Loaded


    public void bttnRefresh_Click(object sender, RoutedEventArgs e)
    {
      // Reruns the full load, connection check included; the handler uses neither argument, so
      // null is passed for both.
      Window_Loaded(null, null);
    } // bttnRefresh_Click


    private void bttnShowLensParameters_Click(object sender, RoutedEventArgs e)
    {
      // Runs on the UI thread, unlike Window_Loaded; any status other than tofErrorNone stops here
      // with a message.
      Status status = lorvedorTofApi_.getLensParameters(out List<IntrinsicData> intrinsicDatas, out List<ExtrinsicData> extrinsicDatas);

      if (status != Status.tofErrorNone)
      {
        MessageBox.Show("Error reading lens parameters: " + status, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        return;
      } // if

      string s = "";
      // Loops to the longer of the two lists, so a lens index present in only one list gets only
      // that section, and a null entry is reported as text instead of calling ToString on it.
      for (int i = 0; i < Math.Max(intrinsicDatas.Count, extrinsicDatas.Count); i++)
      {
        // Puts Utils.nlnl between lenses but not before the first, which is recognised by s still
        // being empty.
        if (s != "")
          s += Utils.nlnl;
        s += "Lens index " + i + Utils.nl;

        if (i < intrinsicDatas.Count)
        {
          if (intrinsicDatas[i] != null)
          {
            s += Utils.nl + "Intrinsic data:" + Utils.nlnl;
            s += intrinsicDatas[i].ToString() + Utils.nl;
          }
          else
            s += "Intrinsic data  IS NULL!" + Utils.nl;
        } // if

        if (i < extrinsicDatas.Count)
        {
          if (extrinsicDatas[i] != null)
          {
            s += Utils.nl + "Extrinsic data:" + Utils.nlnl;
            s += extrinsicDatas[i].ToString() + Utils.nl;
          }
          else
            s += "Extrinsic data  IS NULL!" + Utils.nl;
        } // if
      } // for i

      
      // On the first press lensParamWindow_ is null, so set throws and the catch creates the
      // window; any later exception from set, Show or Activate also replaces it with a new one.
      try
      {
        lensParamWindow_.set("Lens Parameters", s);

        lensParamWindow_.Show();
        lensParamWindow_.Activate();
      } catch
      {
        lensParamWindow_ = new TextWindow();
        lensParamWindow_.set("Lens Parameters", s);
        lensParamWindow_.Show();
        lensParamWindow_.Activate();
      } // try catch
    } // bttnShowLensParameters_Click


    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Closing this window also closes the lens window, so it does not stay open on its own.
      if (lensParamWindow_ != null)
        lensParamWindow_.Close();
    } // Window_Closing
  } // class
} // namespace
