/*
 * Turns the device's polled memory map into the state shown for one selected battery (Akk) and for
 * the values in a second model (Akb). UpdateSettings rebuilds the seven SostAkk checkbox rows and
 * copies the battery number into AkkInfo. UpdateData then fills those rows and Akk's flags from
 * the digital output bits (dos), the system bits (bss) and the boolean settings. It must therefore
 * run after UpdateSettings, because it writes SostAkk by index 0 to 6. The three view-mode
 * properties share one field, and only one of them reads true at a time.
 */
using Modbus.MemoryMap.MemoryMapDevice;
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using Modbus.ModbusClient;
using REPEI.Dictionary;
using REPEI.Model;
using REPEI.ModelView.Lists;
using REPEI.View;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace REPEI.ModelView.Monitor
{
  internal class MonAkbInfo_ModelView : BaseModelView
  {
    /// <summary>
    /// All three models start with battery number 0. Collection synchronization is queued onto the
    /// UI dispatcher because WPF requires it there, and it lets the polling code change both
    /// collections under _collectionOfObjectsSync.
    /// </summary>
    public MonAkbInfo_ModelView()
    {
      Akk = new Akb_model(0);
      Akb = new Akb_model(0);
      AkkInfo = new InfoAkbs_Model(0);
      Application.Current.Dispatcher.BeginInvoke(new Action(() =>
      {
        BindingOperations.EnableCollectionSynchronization(ObsPointsMin, _collectionOfObjectsSync);
        BindingOperations.EnableCollectionSynchronization(SostAkk, _collectionOfObjectsSync);
      }), new object[0]);
    }

    public ObservableCollection<Point> ObsPointsMin { get; set; } = new ObservableCollection<Point>();
    /// <summary>
    /// Row order is fixed: rows 0 to 4 follow listSignForViewAkk, and UpdateData writes rows 5 and
    /// 6 directly.
    /// </summary>
    public ObservableCollection<CheckBox_Model> SostAkk { get; set; } = new ObservableCollection<CheckBox_Model>();

    public Akb_model akb_ { get; set; }

    public Akb_model Akb
    {
      get
      {
        return akb_;
      }
      set
      {
        akb_ = value;
        NotifyPropertyChanged("Akb");
      }
    }

    public Akb_model akk_ { get; set; }

    /// <summary>
    /// The view's two statistic controls get the new battery number only when a view is attached;
    /// the constructor's assignment runs before one exists. The value must not be null once a view
    /// is attached, since NumAkb is read from it.
    /// </summary>
    public Akb_model Akk
    {
      get
      {
        return akk_;
      }
      set
      {
        akk_ = value;
        if (userControl != null)
        {
          ((MonAkbInfo_View)userControl).MaiStat.NumAkk = akk_.NumAkb;
          ((MonAkbInfo_View)userControl).MaiStatViravn.NAkk = akk_.NumAkb;
        }
        NotifyPropertyChanged("Akk");
      }
    }

    public InfoAkbs_Model akkInfo_ { get; set; }

    public InfoAkbs_Model AkkInfo
    {
      get
      {
        return akkInfo_;
      }
      set
      {
        akkInfo_ = value;
        NotifyPropertyChanged("AkkInfo");
      }
    }

    /// <summary>
    /// IsChart, IsStatistic and IsStatisticViravn act as one three-way selector over sostViewAkb_
    /// (0, 1, 2). Each setter ignores the assigned value and selects its own mode, and it notifies
    /// all three so the other two read false.
    /// </summary>
    public bool IsChart
    {
      get
      {
        return sostViewAkb_ == 0;
      }
      set
      {
        sostViewAkb_ = 0;
        NotifyPropertyChanged("IsChart");
        NotifyPropertyChanged("IsStatistic");
        NotifyPropertyChanged("IsStatisticViravn");
      }
    }

    public bool IsStatistic
    {
      get
      {
        return sostViewAkb_ == 1;
      }
      set
      {
        sostViewAkb_ = 1;
        NotifyPropertyChanged("IsChart");
        NotifyPropertyChanged("IsStatistic");
        NotifyPropertyChanged("IsStatisticViravn");
      }
    }

    public bool IsStatisticViravn
    {
      get
      {
        return sostViewAkb_ == 2;
      }
      set
      {
        sostViewAkb_ = 2;
        NotifyPropertyChanged("IsChart");
        NotifyPropertyChanged("IsStatistic");
        NotifyPropertyChanged("IsStatisticViravn");
      }
    }

    /// <summary>
    /// The setter casts userControl without a null check, so it needs a MonAkbInfo_View to be
    /// attached already. The value is also passed on as the statistic control's AccessEdit.
    /// </summary>
    public bool IsVolt
    {
      get
      {
        return IsVolt_;
      }
      set
      {
        IsVolt_ = value;
        ((MonAkbInfo_View)userControl).MaiStat.AccessEdit = value;
        NotifyPropertyChanged("IsVolt");
      }
    }

    public bool IsViewInfJournalEvent
    {
      get
      {
        return isViewInfJournalEvent_;
      }
      set
      {
        isViewInfJournalEvent_ = value;
        NotifyPropertyChanged("IsViewInfJournalEvent");
      }
    }

    /// <summary>
    /// Clearing before adding keeps exactly seven rows on every call, in the order UpdateData
    /// indexes them.
    /// </summary>
    protected override bool UpdateSettings(CancellationToken cancellationToken)
    {
      SostAkk.Clear();
      SostAkk.Add(new CheckBox_Model
      {
        Name = ((string)Application.Current.Resources["m_strUskoreniiIsnos"])
      });
      SostAkk.Add(new CheckBox_Model
      {
        Name = ((string)Application.Current.Resources["m_strDegradaciya"])
      });
      SostAkk.Add(new CheckBox_Model
      {
        Name = ((string)Application.Current.Resources["m_strTeplovoiRazgonDO"])
      });
      SostAkk.Add(new CheckBox_Model
      {
        Name = ((string)Application.Current.Resources["m_strViravnivanieRazresheno"])
      });
      SostAkk.Add(new CheckBox_Model
      {
        Name = ((string)Application.Current.Resources["m_strViravnivanie"])
      });
      SostAkk.Add(new CheckBox_Model
      {
        Name = ((string)Application.Current.Resources["m_strNotBind"])
      });
      SostAkk.Add(new CheckBox_Model
      {
        Name = ((string)Application.Current.Resources["m_strAlarmSensor"])
      });
      AkkInfo.NumAkb = Akk.NumAkb;
      return true;
    }

    /// <summary>
    /// When the serial port is closed, the method returns true and leaves every model unchanged. A
    /// null reading of dos, bss or the settings returns false before any model is touched.
    /// </summary>
    protected override bool UpdateData(CancellationToken cancellationToken)
    {
      if (Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).modbusTransport.SerialIsOpen())
      {
        // Batteries are numbered from 1; akkIdx is the zero-based offset. Each battery has 6 analog
        // slots, voltage at akkIdx*6 and temperature at akkIdx*6+1, e.g. battery 3 reads slots 12 and
        // 13.
        var akkIdx = Akk.NumAkb - 1;
        // The slot count comes from the enum's Count member, so the per-battery stride follows
        // that enum.
        var count = (int)AnalogSignalSecondaryAkk.ANALOG_SIGNAL_SEC_AKK_Count;
        var voltAkk = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondaryAkk(akkIdx * count);
        var tempAkk = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondaryAkk(akkIdx * count + 1);
        var dos = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDOS();
        if (dos == null || dos.Length == 0)
        {
          return false;
        }

        var bss = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetBSS();
        if (bss == null)
        {
          return false;
        }

        var ustsConsBool = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetUstsConsBool(RepeyUst.ALG_SETTINGS_BOOL);
        if (ustsConsBool == null)
        {
          return false;
        }

        var chanelSensorOnAkk = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetChanelSensorOnAkk(akkIdx);
        // When the battery's sensor channel is neither Inet nor Ble, Akk is reset and no state is
        // derived. The Akb, name and date updates below still run.
        if (chanelSensorOnAkk != (int)itypeChanelsSensorOnAkk.Chanel_Inet && chanelSensorOnAkk != (int)itypeChanelsSensorOnAkk.Chanel_Ble)
        {
          Akk.Reset();
        }
        else
        {
          var algAlignment = false;
          var isAlarmWarning = false;
          var isAlarmWarningError = false;
          // Each signal ID is the base of a block, one bit per battery, so base + akkIdx picks this
          // battery's bit, e.g. 96 + 2 = 98 for battery 3.
          for (var i = 0; i < ListBaseSign.Length; i++)
          {
            var isSignalSet = dos[(int)ListBaseSign[i] + akkIdx];
            for (var j = 0; j < listSignForViewAkk.Length; j++)
            {
              if (ListBaseSign[i] == listSignForViewAkk[j])
              {
                SostAkk[j].Value = isSignalSet;
              }
            }

            if (isSignalSet && ListBaseSign[i] == bfsw_BinaryOutputSignalID.SIGN_Z_ALG_BALANS_ON)
            {
              algAlignment = true;
            }

            if (isAlarmWarningError)
            {
              continue;
            }

            if (!isSignalSet)
            {
              continue;
            }

            if (ListBaseSign[i] == bfsw_BinaryOutputSignalID.SIGN_WARN_1)
            {
              isAlarmWarning = true;
              continue;
            }

            if (!mapBosToUstBool.ContainsKey(ListBaseSign[i]))
            {
              continue;
            }

            var velralioIdUst = mapBosToUstBool[ListBaseSign[i]];
            // This walks ustsConsBool's length but reads ALG_SETTINGS_BOOL at the same index, so
            // both arrays must line up position for position.
            for (var k = 0; k < ustsConsBool.Length; k++)
            {
              if (RepeyUst.ALG_SETTINGS_BOOL[k] != velralioIdUst)
              {
                continue;
              }

              if (ustsConsBool[k])
              {
                isAlarmWarningError = true;
                break;
              }

              isAlarmWarning = true;
              break;
            }
          }

          var isWarningSignal = false;
          var isAlarmSignal = false;
          // This is the second, separate classification that feeds SostValueSignalization, and it
          // stops at the first alarm. SIGN_Z_WARN_BAC only warns. Every other entry of
          // ListBaseAvarSign has a key in mapBosSignToUstBool, so the indexer below finds one.
          for (var l = 0; l < ListBaseAvarSign.Length; l++)
          {
            if (isAlarmSignal)
            {
              break;
            }

            if (!dos[(int)ListBaseAvarSign[l] + akkIdx])
            {
              continue;
            }

            if (ListBaseAvarSign[l] == bfsw_BinaryOutputSignalID.SIGN_Z_WARN_BAC)
            {
              isWarningSignal = true;
              continue;
            }

            var velralioIdUst = mapBosSignToUstBool[ListBaseAvarSign[l]];
            for (var m = 0; m < ustsConsBool.Length; m++)
            {
              if (RepeyUst.ALG_SETTINGS_BOOL[m] != velralioIdUst)
              {
                continue;
              }

              if (ustsConsBool[m])
              {
                isAlarmSignal = true;
                break;
              }

              isWarningSignal = true;
              break;
            }
          }
          
          // A set bit at CONNECT_SIGN + akkIdx marks the battery disconnected. In that branch,
          // voltage, temperature and SostValueSignalization keep their previous values.
          if (bss[(int)TypeBitArrayBSS_Sign.CONNECT_SIGN + akkIdx])
          {
            Akk.SostValue = SostAkb.SA_Disconnect;
            Akk.IsNotConnectBle = true;
            Akk.IsKz = false;
          }
          else
          {
            // State priority: balancing, then error, then warning, else normal.
            Akk.SostValue = algAlignment ? SostAkb.SA_AlgViravnivanie : (isAlarmWarningError ? SostAkb.SA_Error : isAlarmWarning ? SostAkb.SA_Warning : SostAkb.SA_Normal);
            Akk.SostValueSignalization = isAlarmSignal ? SostAkb.SA_Error : isWarningSignal ? SostAkb.SA_Warning : SostAkb.SA_Normal;
            Akk.IsKz = dos[(int)bfsw_BinaryOutputSignalID.SIGN_WARN_3 + akkIdx];
            Akk.IsNotConnectBle = false;
            Akk.VoltValue = voltAkk;
            Akk.TempValue = tempAkk;
          }
          
          // These two rows are read from fixed offsets in dos and bss instead of through
          // ListBaseSign.
          SostAkk[5].Value = dos[480 + akkIdx];
          SostAkk[6].Value = bss[28 + akkIdx];
          // isAlarmU is true while the SIGN_ALARM_2 or SIGN_ALARM_3 bit is set for this battery,
          // and is cleared otherwise.
          if (dos[(int)bfsw_BinaryOutputSignalID.SIGN_ALARM_3 + akkIdx] || dos[(int)bfsw_BinaryOutputSignalID.SIGN_ALARM_2 + akkIdx])
          {
            Akk.isAlarmU = true;
          }
          else
          {
            Akk.isAlarmU = false;
          }

          // isAlarmT is true while any of the SIGN_ALARM_4, SIGN_ALARM_5 or SIGN_WARN_4 bits is
          // set for this battery.
          if (dos[(int)bfsw_BinaryOutputSignalID.SIGN_ALARM_4 + akkIdx] || dos[(int)bfsw_BinaryOutputSignalID.SIGN_ALARM_5 + akkIdx] || dos[(int)bfsw_BinaryOutputSignalID.SIGN_WARN_4 + akkIdx])
          {
            Akk.isAlarmT = true;
          }
          else
          {
            Akk.isAlarmT = false;
          }
        }

        // Akb is refreshed from fixed slots of the general secondary analog array, whatever the
        // sensor channel. A null read returns false after Akk has already been updated.
        var aosSecondary = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetAOSSecondary();
        if (aosSecondary == null)
        {
          return false;
        }

        Akb.VoltValue = aosSecondary[0];
        Akb.TokValue = aosSecondary[1];
        Akb.TempValue = aosSecondary[17];
        AkkInfo.NameAkb = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetNameAkk(akkIdx);
        AkkInfo.DateTimeAkb = Global.modbusClient.GetMemMap(DeviceId.UNKNOWN).GetDateTimeAkk(akkIdx);
      }

      return true;
    }

    public override void UpdateCurrentModel(CancellationToken cancellationToken)
    {
      // Both notifications are raised before the base call so that bindings re-read IsVolt and
      // IsViewAllSings.
      NotifyPropertyChanged("IsVolt");
      NotifyPropertyChanged("IsViewAllSings");
      base.UpdateCurrentModel(cancellationToken);
      // Reset to -1 when polling ends (this screen is hidden), so the signal journal elsewhere is
      // unfiltered.
      SignalsList_ModelView.NumAkk = -1;
    }

    /// <summary>
    /// Entries are base IDs of per-battery bit blocks, and their order is the order the
    /// classification loop checks them in.
    /// </summary>
    public static bfsw_BinaryOutputSignalID[] ListBaseSign =
    {
      bfsw_BinaryOutputSignalID.SIGN_ALARM_1, bfsw_BinaryOutputSignalID.SIGN_ALARM_2, bfsw_BinaryOutputSignalID.SIGN_ALARM_3,
      bfsw_BinaryOutputSignalID.SIGN_ALARM_4, bfsw_BinaryOutputSignalID.SIGN_ALARM_5, bfsw_BinaryOutputSignalID.SIGN_WARN_1,
      bfsw_BinaryOutputSignalID.SIGN_WARN_2, bfsw_BinaryOutputSignalID.SIGN_WARN_3, bfsw_BinaryOutputSignalID.SIGN_WARN_4,
      (bfsw_BinaryOutputSignalID)608, bfsw_BinaryOutputSignalID.SIGN_Z_ALG_BALANS_ON
    };

    public static bfsw_BinaryOutputSignalID[] ListBaseAvarSign =
    {
      bfsw_BinaryOutputSignalID.SIGN_WarnT_1, bfsw_BinaryOutputSignalID.SIGN_WarnT_2, bfsw_BinaryOutputSignalID.SIGN_WarnT_3,
      bfsw_BinaryOutputSignalID.SIGN_WarnT_4, bfsw_BinaryOutputSignalID.SIGN_Z_WARN_BAC
    };

    private readonly object _collectionOfObjectsSync = new object();

    /// <summary>
    /// Several alarm signals share one setting. SIGN_WARN_1, ID 608 and balancing have no entry, so
    /// they never reach the setting check.
    /// </summary>
    private readonly Dictionary<bfsw_BinaryOutputSignalID, RepeyIdUst> mapBosToUstBool =
      new Dictionary<bfsw_BinaryOutputSignalID, RepeyIdUst>
      {
        { bfsw_BinaryOutputSignalID.SIGN_ALARM_1, RepeyIdUst.BFSW_SETID_V813 },
        { bfsw_BinaryOutputSignalID.SIGN_ALARM_2, RepeyIdUst.BFSW_SETID_V813 },
        { bfsw_BinaryOutputSignalID.SIGN_ALARM_3, RepeyIdUst.BFSW_SETID_V813 },
        { bfsw_BinaryOutputSignalID.SIGN_ALARM_4, RepeyIdUst.BFSW_SETID_V813 },
        { bfsw_BinaryOutputSignalID.SIGN_ALARM_5, RepeyIdUst.BFSW_SETID_V813 },
        { bfsw_BinaryOutputSignalID.SIGN_WARN_2, RepeyIdUst.BFSW_SETID_V814 },
        { bfsw_BinaryOutputSignalID.SIGN_WARN_3, RepeyIdUst.BFSW_SETID_V815 },
        { bfsw_BinaryOutputSignalID.SIGN_WARN_4, RepeyIdUst.BFSW_SETID_V816 }
      };

    private readonly Dictionary<bfsw_BinaryOutputSignalID, RepeyIdUst> mapBosSignToUstBool =
      new Dictionary<bfsw_BinaryOutputSignalID, RepeyIdUst>
      {
        { bfsw_BinaryOutputSignalID.SIGN_WarnT_1, RepeyIdUst.BFSW_SETID_V813 },
        { bfsw_BinaryOutputSignalID.SIGN_WarnT_2, RepeyIdUst.BFSW_SETID_V814 },
        { bfsw_BinaryOutputSignalID.SIGN_WarnT_3, RepeyIdUst.BFSW_SETID_V815 },
        { bfsw_BinaryOutputSignalID.SIGN_WarnT_4, RepeyIdUst.BFSW_SETID_V816 }
      };

    /// <summary>
    /// This is the public backing field of IsVolt, and it starts as true.
    /// </summary>
    public bool IsVolt_ = true;
    /// <summary>
    /// Position j here selects SostAkk row j, so this order must match the first five rows added in
    /// UpdateSettings.
    /// </summary>
    private ModbusLib.ModbusClient.MemoryMapDevice.Param.bfsw_BinaryOutputSignalID[] listSignForViewAkk =
    {
      bfsw_BinaryOutputSignalID.SIGN_ALARM_1, bfsw_BinaryOutputSignalID.SIGN_WARN_2, bfsw_BinaryOutputSignalID.SIGN_WARN_4,
      (bfsw_BinaryOutputSignalID)608, bfsw_BinaryOutputSignalID.SIGN_Z_ALG_BALANS_ON
    };

    private kiwi_BinarySystemSignalID[] listBSSForViewAkk =
      { (kiwi_BinarySystemSignalID)6, (kiwi_BinarySystemSignalID)28 };

    /// <summary>
    /// 0 selects chart, 1 selects statistic and 2 selects IsStatisticViravn; the default 0 makes
    /// IsChart start true.
    /// </summary>
    public int sostViewAkb_;
    private bool isViewInfJournalEvent_;
  }
}
