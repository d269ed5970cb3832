/*
 * Turns the readings of a device polled over Modbus into what a monitoring screen shows: formatted
 * measured values, a charge-state image and label, background colours for warnings, and whether
 * the alignment button is enabled. UpdateData does the work, and it only reads when the serial
 * port is open. It reads an analog block into the numeric properties, then a block of discrete
 * flags that picks the charge state and the active warnings. A boolean settings block decides
 * whether each active warning shows as a warning or an error, and a second discrete block enables
 * the button. Each numeric property keeps its value as the text shown on screen. Setters for the
 * source properties raise change notifications for the display properties derived from them.
 */
using REPEI.Model;
using System;
using System.Windows;
using System.Windows.Media;

namespace REPEI.ModelView.Monitor
{
    class MonInfo_ModelView : BaseModelView
    {
        private int SostValue_;
        /// <summary>
        /// Three display levels. GetColorBrushBySost maps them to brushes: Normal to the
        /// "Transparent" resource, Warning to "Yellow" and Err to "Red".
        /// </summary>
        public enum MISostSign
        {
            MSII_Normal,
            MSII_Warning,
            MSII_Err
        }
        /// <summary>
        /// UpdateData sets this to 0, 1 or 2 from discrete flags. The setter also notifies the
        /// image and label properties, because both are computed from this value on every read.
        /// </summary>
        public int SostValue
        {
            get { return SostValue_; }
            set
            {
                SostValue_ = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(SostBackgrountImages));
                NotifyPropertyChanged(nameof(NameSostAb));
            }
        }
        /// <summary>
        /// The label is looked up by key in the application resources for states 0 to 2. The setter
        /// ignores the assigned value and only raises the notification.
        /// </summary>
        public string NameSostAb
        {
            get
            {
                switch (SostValue)
                {
                    case 0:
                        return (String)Application.Current.Resources["m_strDischarge"];
                    case 1:
                        return (String)Application.Current.Resources["m_strRecharge"];
                    case 2:
                        return (String)Application.Current.Resources["m_strCharge"];
                    default:
                        return "/Resources/Images/ic_zaryad.svg";
                }
            }
            set
            {
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Read-only and computed on each get, so it refreshes only through the notification from
        /// the SostValue setter. State 2 and any value outside 0 to 2 return the same path.
        /// </summary>
        public string SostBackgrountImages
        {
            get
            {
                switch (SostValue)
                {
                    case 0:
                        return "/Resources/Images/ic_razryad.svg";
                    case 1:
                        return "/Resources/Images/ic_podzaryad.svg";
                    case 2:
                        return "/Resources/Images/ic_zaryad.svg";
                    default:
                        return "/Resources/Images/ic_zaryad.svg";
                }
            }
        }
        /// <summary>
        /// Доступность перехода в режим выравнивания
        /// </summary>
        private bool isEnableButtonViravn_;
        public bool IsEnableButtonViravn
        {
            get { return isEnableButtonViravn_; }
            set
            {
                isEnableButtonViravn_ = value;
                NotifyPropertyChanged();
            }
        }
        /// <summary>
        /// Выбор датчиков
        /// </summary>
        private bool isSensorSelect_;
        public bool IsSensorSelect
        {
            get { return isSensorSelect_; }
            set
            {
                isSensorSelect_ = value;
                NotifyPropertyChanged();
            }
        }
        private bool isViewInfJournalEvent_;
        public bool IsViewInfJournalEvent
        {
            get { return isViewInfJournalEvent_; }
            set
            {
                isViewInfJournalEvent_ = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The displayed text is the only store for the voltage. It starts as the dash placeholder,
        /// so the view shows a dash until the first successful read.
        /// </summary>
        private String VoltValueString_ = "——";

        /// <summary>
        /// The getter parses the stored text, so it returns the rounded value. Setting 12.34 stores
        /// "12.3" and reads back as 12.3. NaN stores the placeholder, which fails to parse, so the
        /// getter then returns 0. Formatting and parsing both use the current culture, so the text
        /// round-trips.
        /// </summary>
        public double VoltValue
        {
            get
            {
                double u = 0;
                double.TryParse(VoltValueString_, out u);
                return u;
            }
            set
            {
                if (!Double.IsNaN(value))
                {
                    VoltValueString_ = value.ToString("0.#");
                }
                else
                {
                    VoltValueString_ = "——";
                }
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(VoltValueString));
            }
        }


        /// <summary>
        /// Assigning text here raises only this property's notification, not VoltValue's, even
        /// though VoltValue is parsed from the same field.
        /// </summary>
        public string VoltValueString
        {
            get { return VoltValueString_; }
            set
            {
                VoltValueString_ = value;
                NotifyPropertyChanged();
            }
        }
        

        private String TokValueString_ = "——";

        /// <summary>
        /// "0.0#" always keeps at least one decimal and at most two. For example, 5 becomes "5.0"
        /// and 1.236 becomes "1.24". Apart from the format, it follows the same text-backed scheme
        /// as VoltValue.
        /// </summary>
        public double TokValue
        {
            get
            {
                double u = 0;
                double.TryParse(TokValueString_, out u);
                return u;
            }
            set
            {
                if (!Double.IsNaN(value))
                {
                    TokValueString_ = value.ToString("0.0#");
                }
                else
                {
                    TokValueString_ = "——";
                }
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(TokValueString));
            }
        }

        public string TokValueString
        {
            get { return TokValueString_; }
            set
            {
                TokValueString_ = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the values above, the pulsation values are stored as raw doubles, with no
        /// formatting and no NaN placeholder.
        /// </summary>
        public double pulsU_ = 0;
        public double PulsU
        {
            get { return pulsU_; }
            set
            {
                pulsU_ = value;
                NotifyPropertyChanged();
            }
        }

        public double pulsI_ = 0;
        public double PulsI
        {
            get { return pulsI_; }
            set
            {
                pulsI_ = value;
                NotifyPropertyChanged();
            }
        }

        private String TempAbValueString_ = "——";
        /// <summary>
        /// Same scheme as VoltValue: one decimal, with NaN shown as the placeholder and read back
        /// as 0.
        /// </summary>
        public double TempAbValue
        {
            get
            {
                double u = 0;
                double.TryParse(TempAbValueString_, out u);
                return u;
            }
            set
            {
                if (!Double.IsNaN(value))
                {
                    TempAbValueString_ = value.ToString("0.#");
                }
                else
                {
                    TempAbValueString_ = "——";
                }

                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(TempAbValueString));
            }
        }

        public string TempAbValueString
        {
            get { return TempAbValueString_; }
            set
            {
                TempAbValueString_ = value;
                NotifyPropertyChanged();
            }
        }

        private String TempCabValueString_ = "——";
        public double TempCabValue
        {
            get
            {
                double u = 0;
                double.TryParse(TempCabValueString_, out u);
                return u;
            }
            set
            {
                if (!Double.IsNaN(value))
                {
                    TempCabValueString_ = value.ToString("0.#");
                }
                else
                {
                    TempCabValueString_ = "——";
                }
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(TempCabValueString));
            }
        }

        public string TempCabValueString
        {
            get { return TempCabValueString_; }
            set
            {
                TempCabValueString_ = value.ToString();
                NotifyPropertyChanged();
            }
        }

        private String TempOutValueString_ = "——";

        public double TempOutValue
        {
            get
            {
                double u = 0;
                double.TryParse(TempOutValueString_, out u);
                return u;
            }
            set
            {
                if (!Double.IsNaN(value))
                {
                    TempOutValueString_ = value.ToString("0.#");
                }
                else
                {
                    TempOutValueString_ = "——";
                }
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(TempOutValueString));
            }
        }

        public string TempOutValueString
        {
            get { return TempOutValueString_; }
            set
            {
                TempOutValueString_ = value.ToString();
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Returns the brush resource for a level. MSII_Normal and any unlisted value share the
        /// transparent case.
        /// </summary>
        private SolidColorBrush GetColorBrushBySost(MISostSign sost)
        {
            switch (sost)
            {
                case MISostSign.MSII_Warning:
                    return (SolidColorBrush)Application.Current.Resources["Yellow"];
                case MISostSign.MSII_Err:
                    return (SolidColorBrush)Application.Current.Resources["Red"];
                case MISostSign.MSII_Normal:
                default:
                    return (SolidColorBrush)Application.Current.Resources["Transparent"];
            }
        }


        /// <summary>
        /// Computed from USost_ on every get. The setter ignores the value and only notifies. In
        /// practice the USost setter raises this notification so the background repaints when the
        /// level changes.
        /// </summary>
        public SolidColorBrush BrushBackgroundUSost
        {
            get
            {
                return GetColorBrushBySost(USost_);
            }
            set
            {
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Every warning level starts as Normal, so all backgrounds stay transparent until
        /// UpdateData assigns them.
        /// </summary>
        private MISostSign USost_ = MISostSign.MSII_Normal;
        public MISostSign USost
        {
            get { return USost_; }
            set
            {
                USost_ = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(BrushBackgroundUSost));
            }
        }

        public SolidColorBrush BrushBackgroundPulsUSost
        {
            get
            {
                return GetColorBrushBySost(PulsUSost_);
            }
            set
            {
                NotifyPropertyChanged();
            }
        }

        private MISostSign PulsUSost_ = MISostSign.MSII_Normal;
        public MISostSign PulsUSost
        {
            get { return PulsUSost_; }
            set
            {
                PulsUSost_ = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(BrushBackgroundPulsUSost));
            }
        }
        public SolidColorBrush BrushBackgroundISost
        {
            get
            {
                return GetColorBrushBySost(ISost_);
            }
            set
            {
                NotifyPropertyChanged();
            }
        }
        private MISostSign ISost_ = MISostSign.MSII_Normal;
        public MISostSign ISost
        {
            get { return ISost_; }
            set
            {
                ISost_ = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(BrushBackgroundISost));
            }
        }
        public SolidColorBrush  BrushBackgroundPulsISost
        {
            get
            {
                return GetColorBrushBySost(PulsISost_);
            }
            set
            {
                NotifyPropertyChanged();
            }
        }
        private MISostSign PulsISost_ = MISostSign.MSII_Normal;
        public MISostSign PulsISost
        {
            get { return PulsISost_; }
            set
            {
                PulsISost_ = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(BrushBackgroundPulsISost));
            }
        }
        public SolidColorBrush BrushBackgroundTShkafSost
        {
            get
            {
                return GetColorBrushBySost(TShkafSost_);
            }
            set
            {
                NotifyPropertyChanged();
            }
        }
        private MISostSign TShkafSost_ = MISostSign.MSII_Normal;
        public MISostSign TShkafSost
        {
            get { return TShkafSost_; }
            set
            {
                TShkafSost_ = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(BrushBackgroundTShkafSost));
            }
        }
        public SolidColorBrush BrushBackgroundTPomeshSost
        {
            get
            {
                return GetColorBrushBySost(TPomeshSost_);
            }
            set
            {
                NotifyPropertyChanged();
            }
        }
        private MISostSign TPomeshSost_ = MISostSign.MSII_Normal;
        public MISostSign TPomeshSost
        {
            get { return TPomeshSost_; }
            set
            {
                TPomeshSost_ = value;
                NotifyPropertyChanged();
                NotifyPropertyChanged(nameof(BrushBackgroundTPomeshSost));
            }
        }

        public MonInfo_ModelView()
        {
        }

        /// <summary>
        /// This screen has no settings to load, so it always reports success.
        /// </summary>
        protected override bool UpdateSettings(System.Threading.CancellationToken cancellationToken)
        {
            return true;
        }

        /// <summary>
        /// Returns false as soon as any block read comes back null. Properties already assigned
        /// earlier in the same pass keep their new values, and later blocks are not read.
        /// </summary>
        protected override bool UpdateData(System.Threading.CancellationToken cancellationToken)
        {
            // With the port closed nothing is read and true is returned, so a closed port does not
            // count as a failed pass.
            if (Global.modbusClient.GetMemMap().modbusTransport.SerialIsOpen())
            {
                // АОС
                var aos_info_data = Global.modbusClient.GetMemMap().GetAOSSecondary();
                if (aos_info_data != null)
                {
                    // Fixed positions in the analog array feed the properties: 0, 1, 7, 6, 14, 17
                    // and 18. Each numeric setter turns NaN into the dash placeholder.
                    VoltValue = aos_info_data[0];
                    TokValue = aos_info_data[1];
                    PulsI = aos_info_data[7];
                    PulsU = aos_info_data[6];

                    TempAbValue = aos_info_data[14];
                    TempCabValue = aos_info_data[17];
                    TempOutValue = aos_info_data[18];
                }
                else
                {
                    return false;
                }
                // РЭПЭУ
                var dos = Global.modbusClient.GetMemMap().GetDOS(16, 0);
                if (dos == null)
                {
                    return false;
                }
                // Priority order is dos[4], then dos[6], then dos[5]. For example, if dos[4] and
                // dos[5] are both set, SostValue becomes 0. If none is set, SostValue keeps its
                // previous value.
                if (dos[4] == true)
                {
                    SostValue = 0;
                }
                else if (dos[6] == true)
                {
                    SostValue = 1;
                }
                else if (dos[5] == true)
                {
                    SostValue = 2;
                }
                // Состояние предупреждений
                var alg_warnings = Global.modbusClient.GetMemMap().GetUstsConsBool(ModbusLib.ModbusClient.MemoryMapDevice.Param.RepeyUst.ALG_SETTINGS_BOOL);
                if (alg_warnings == null)
                {
                    return false;
                }

                // The first set flag among dos[0], dos[1] and dos[3] wins, and uses
                // alg_warnings[5], [6] or [8] respectively. For example, dos[1] set with
                // alg_warnings[6] false gives Warning (yellow). If none is set, the level is
                // Normal.
                if(dos[0] == true)
                {
                    USost = alg_warnings[5] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else if (dos[1] == true)
                {
                    USost = alg_warnings[6] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else if (dos[3] == true)
                {
                    USost = alg_warnings[8] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else
                {
                    USost = MISostSign.MSII_Normal;
                }
                // Single-flag levels use these pairs: dos[2] with alg_warnings[7], dos[7] with
                // [10], and dos[9] with [11].
                if (dos[2] == true)
                {
                    PulsUSost = alg_warnings[7] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else
                {
                    PulsUSost = MISostSign.MSII_Normal;
                }
                if (dos[7] == true)
                {
                    ISost = alg_warnings[10] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else
                {
                    ISost = MISostSign.MSII_Normal;
                }
                if (dos[9] == true)
                {
                    PulsISost = alg_warnings[11] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else
                {
                    PulsISost = MISostSign.MSII_Normal;
                }
                // Checked in order: dos[10], dos[11], dos[12], paired with alg_warnings[12], [13]
                // and [14].
                if (dos[10] == true)
                {
                    TShkafSost = alg_warnings[12] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else if (dos[11] == true)
                {
                    TShkafSost = alg_warnings[13] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else if (dos[12] == true)
                {
                    TShkafSost = alg_warnings[14] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else
                {
                    TShkafSost = MISostSign.MSII_Normal;
                }
                // Checked in order: dos[13], then dos[14], paired with alg_warnings[15] and [16].
                if (dos[13] == true)
                {
                    TPomeshSost = alg_warnings[15] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else if (dos[14] == true)
                {
                    TPomeshSost = alg_warnings[16] ? MISostSign.MSII_Err : MISostSign.MSII_Warning;
                }
                else 
                {
                    TPomeshSost = MISostSign.MSII_Normal;
                }
                // Возможность перехода в режим выравнивания
                var soViravnivanie = Global.modbusClient.GetMemMap().GetDOS(20, 608);
                if (soViravnivanie == null)
                {
                    return false;
                }

                bool resSum = false;
                for (int i = 0; i < soViravnivanie.Length; i++)
                {
                    resSum |= soViravnivanie[i];
                }
                IsEnableButtonViravn = resSum;
            }
            return true;
        }

        /// <summary>
        /// Refreshes the binding of IsViewAllSings once, before the base UpdateCurrentModel runs.
        /// </summary>
        public override void UpdateCurrentModel(System.Threading.CancellationToken cancellationToken)
        {
            NotifyPropertyChanged(nameof(IsViewAllSings));
            
            base.UpdateCurrentModel(cancellationToken);
        }
    }
}
