/*
 * Drives two per-battery bar charts from a Modbus memory map, one for voltage (PlotModel) and one
 * for temperature (PlotModel1). UpdateSettings reads the battery count and six bound settings,
 * rebuilds both charts through ColumnSeries when that count changes, and redraws the dashed low
 * and high bound lines. UpdateData reads analog values, binary outputs and boolean settings,
 * writes each battery's voltage and temperature into the columns, colours each column from its
 * alarm and warning bits, and publishes the smallest and largest values seen. UpdateData
 * dereferences PlotModel and uses CurentCountAkb, so UpdateSettings must have run first.
 */
using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using REPEI.Utilites;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using UST = Modbus.MemoryMap.MemoryMapDevice.RepeyIdUst;

namespace REPEI.ModelView.Monitor
{

    internal class MonDiagram_ModelView : BaseModelView
    {
        /// <summary>
        /// Set at the end of each UpdateData pass while the port is open; the setter raises
        /// NotifyPropertyChanged so bound views refresh.
        /// </summary>
        public double MaxValueU
        {
            get => MaxValueU_;
            set { MaxValueU_ = value; NotifyPropertyChanged(); }
        }
        double MaxValueU_;

        public double MaxValueT
        {
            get => MaxValueT_;
            set { MaxValueT_ = value; NotifyPropertyChanged(); }
        }
        double MaxValueT_;

        public double MinValueU
        {
            get => MinValueU_;
            set { MinValueU_ = value; NotifyPropertyChanged(); }
        }
        double MinValueU_;

        public double MinValueT
        {
            get => MinValueT_;
            set { MinValueT_ = value; NotifyPropertyChanged(); }
        }
        double MinValueT_;

        public PlotModel PlotModel
        {
            get => PlotModel_;
            set { PlotModel_ = value; NotifyPropertyChanged(); }
        }
        PlotModel PlotModel_;

        public PlotModel PlotModel1
        {
            get => PlotModel1_;
            set { PlotModel1_ = value; NotifyPropertyChanged(); }
        }
        PlotModel PlotModel1_;

        /// <summary>
        /// Battery count read by UpdateSettings; it sets how many bound points are drawn and caps
        /// how many columns UpdateData fills.
        /// </summary>
        int CurentCountAkb;
        /// <summary>
        /// Maps each voltage alarm or warning output to the boolean setting that decides its
        /// severity. The signal id is the DOS index of battery 0's bit, and battery i sits at id +
        /// i. Both alarms share V813.
        /// </summary>
        Dictionary<bfsw_BinaryOutputSignalID, UST> MapBosToUstBoolU = new Dictionary<bfsw_BinaryOutputSignalID, UST>
        {
            { bfsw_BinaryOutputSignalID.SIGN_ALARM_2, UST.BFSW_SETID_V813 },
            { bfsw_BinaryOutputSignalID.SIGN_ALARM_3, UST.BFSW_SETID_V813 },
            { bfsw_BinaryOutputSignalID.SIGN_WARN_2, UST.BFSW_SETID_V814 },
            { bfsw_BinaryOutputSignalID.SIGN_WARN_3, UST.BFSW_SETID_V815 },
        };

        /// <summary>
        /// Same scheme as the voltage map, for the temperature outputs.
        /// </summary>
        Dictionary<bfsw_BinaryOutputSignalID, UST> MapBosToUstBoolT = new Dictionary<bfsw_BinaryOutputSignalID, UST>
        {
            { bfsw_BinaryOutputSignalID.SIGN_ALARM_4, UST.BFSW_SETID_V813 },
            { bfsw_BinaryOutputSignalID.SIGN_ALARM_5, UST.BFSW_SETID_V813 },
            { bfsw_BinaryOutputSignalID.SIGN_WARN_4, UST.BFSW_SETID_V816 }
        };

        /// <summary>
        /// Read positionally by UpdateSettings: indices 0 to 2 are the U low, high and alternate
        /// high bounds, 3 to 5 the same for T.
        /// </summary>
        public static UST[] ListEnumSettings =
        {
            UST.BFSW_SETID_UA_MIN,
            UST.BFSW_SETID_UA_MAKS,
            UST.BFSW_SETID_UA_MAKS_ZAR,
            UST.BFSW_SETID_TA_MIN,
            UST.BFSW_SETID_TA_MAKS,
            UST.BFSW_SETID_TA_MAKS_ZAR
        };

        protected override bool UpdateSettings(CancellationToken cancellationToken)
        {
            var mapVelralio = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN);
            object valueCount = mapVelralio.GetUstObj((int)UST.BFSW_SETID_NA);

            // Without a battery count nothing can be sized, so the pass reports failure.
            if (valueCount == null)
                return false;
            int coutnAkk = (int)valueCount;
            CurentCountAkb = coutnAkk;
            // Charts are rebuilt only when missing or when the column count differs from the
            // device count, so ordinary refreshes keep the existing column values. A rebuild
            // replaces both models and raises property change.
            if (PlotModel == null || ((CustomColumnSeries)PlotModel.Series[0]).GetValidItems().Count != coutnAkk)
            {
                PlotModel = ColumnSeries(CurentCountAkb, "{0:.##}");
                PlotModel1 = ColumnSeries(CurentCountAkb, "{0:.##}");
            }
            float[] SettingsUST = mapVelralio.GetUstsConsReadEachAddrFloat(ListEnumSettings);
            if (SettingsUST == null)
                return false;
            // Only flags 4 and 5 are used below.
            bool[] dos = mapVelralio.GetDOS(16, 0);
            if (dos == null)
                return false;
            var lowBoundU = SettingsUST[0];
            var highBoundU = SettingsUST[1];
            var lowBoundT = SettingsUST[3];
            var highBoundT = SettingsUST[4];

            // Either flag switches the voltage high bound to the alternate value, and flag 5 alone
            // also switches the temperature one. For example, dos[4] set and dos[5] clear gives U
            // high = SettingsUST[2] while T keeps SettingsUST[4].
            if (dos[5] || dos[4]) highBoundU = SettingsUST[2];
            if (dos[5]) highBoundT = SettingsUST[5];

            ((LineSeries)PlotModel.Series[1]).Points.Clear();
            ((LineSeries)PlotModel.Series[2]).Points.Clear();

            ((LineSeries)PlotModel1.Series[1]).Points.Clear();
            ((LineSeries)PlotModel1.Series[2]).Points.Clear();


            // Границы U - на диаграмму напряжений PlotModel, границы T - на диаграмму температур PlotModel1
            // (UpdateData кладёт столбцы U в PlotModel, T - в PlotModel1).
            for (int i = 0; i < CurentCountAkb; i++)
            {
                ((LineSeries)PlotModel.Series[1]).Points.Add(new OxyPlot.DataPoint(i, lowBoundU));
                ((LineSeries)PlotModel.Series[2]).Points.Add(new OxyPlot.DataPoint(i, highBoundU));
                ((LineSeries)PlotModel1.Series[1]).Points.Add(new OxyPlot.DataPoint(i, lowBoundT));
                ((LineSeries)PlotModel1.Series[2]).Points.Add(new OxyPlot.DataPoint(i, highBoundT));

            }
            // Passing true makes OxyPlot re-read the series data rather than only repaint.
            PlotModel.InvalidatePlot(true);
            PlotModel1.InvalidatePlot(true);

            return true;
        }
        protected override bool UpdateData(CancellationToken cancellationToken)
        {
            // With no column items there is nothing to fill, and the pass still counts as a
            // success.
            if (((CustomColumnSeries)PlotModel.Series[0]).GetValidItems() == null)
                return true;
                // Analog values come in blocks of six per battery: offset 0 is voltage and offset
                // 1 is temperature. The other four are not read here.
                int coefficientPlot = 6;
               var memMap = Global.modbusClient.GetMemMap(Modbus.ModbusClient.DeviceId.UNKNOWN);

                // When the serial port is closed, column values and min/max stay as they were and
                // the charts are only redrawn.
                if (memMap.modbusTransport.SerialIsOpen())
                {
                    float[] AOS = memMap.GetAOSSecondaryAkk();
                    if (AOS == null)
                        return false;

                    bool[] dos = memMap.GetDOS();
                    if (dos == null)
                        return false;

                // ustBool is indexed in step with RepeyUst.ALG_SETTINGS_BOOL; the searches below
                // rely on that alignment.
                var ustBool = memMap.GetUstsConsBool(RepeyUst.ALG_SETTINGS_BOOL);
                    if (ustBool == null)
                        return false;

                    // For example, 60 analog values and 12 batteries draw 10 columns. The cap also
                    // keeps i*6+1 inside AOS.
                    int countAkbToDraw = Math.Min(AOS.Length / coefficientPlot, CurentCountAkb);

                    // Starting min above max lets the first valid reading replace both. They are
                    // seeded from battery 0 when its values are numbers; if no reading is valid,
                    // the published min stays 300 and max -300 (273 and -273 for T).
                    double tminU = 300, tmaxU = -300;
                    double tminT = 273, tmaxT = -273;

                    if (REPEI.Helpers.Helpers.IsNumber(AOS[0]))
                    {
                        tminU = AOS[0];
                        tmaxU = AOS[0];
                    }
                    if (REPEI.Helpers.Helpers.IsNumber(AOS[1]))
                    {
                        tminT = AOS[1];
                        tmaxT = AOS[1];
                    }

                    for (int i = 0; i < countAkbToDraw; i++)
                    {
                        // Flags are reset for each battery so one battery's state never colours
                        // the next.
                        bool isLowVoltage = false, isHighVoltage = false, isBlockingVoltage = false;
                        bool isLowTemp = false, isHighTemp = false;

                        // Обработка напряжений
                        for (int k = 0; k < MapBosToUstBoolU.Count; k++)
                        {
                            // Signal id plus battery index selects this battery's bit; for
                            // example, battery 3 with SIGN_WARN_2 reads dos[(int)SIGN_WARN_2 + 3].
                            if (dos[(int)MapBosToUstBoolU.Keys.ElementAt(k) + i])
                            {
                                var val = MapBosToUstBoolU[MapBosToUstBoolU.Keys.ElementAt(k)];
                                for (int j = 0; j < ustBool.Length; j++)
                                {
                                    if (RepeyUst.ALG_SETTINGS_BOOL[j] == val)
                                    {
                                        // A set setting makes the raised signal blocking, a clear
                                        // one a high warning. break only ends the setting search,
                                        // so another signal can still raise the other flag.
                                        if (ustBool[j])
                                        {
                                            isBlockingVoltage = true;
                                            break;
                                        }
                                        else
                                        {
                                            isHighVoltage = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }


                        // Обработка температуры
                        for (int k = 0; k < MapBosToUstBoolT.Count; k++)
                        {
                            if (dos[(int)MapBosToUstBoolT.Keys.ElementAt(k) + i])
                            {
                                var val = MapBosToUstBoolT[MapBosToUstBoolT.Keys.ElementAt(k)];
                                for (int j = 0; j < ustBool.Length; j++)
                                {
                                    if (RepeyUst.ALG_SETTINGS_BOOL[j] == val)
                                    {
                                        // Here a set setting means high temperature and a clear
                                        // one low temperature.
                                        if (ustBool[j])
                                        {
                                            isHighTemp = true;
                                            break;
                                        }
                                        else
                                        {
                                            isLowTemp = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }

                        // Colour priority: blocking voltage or high temperature takes the bound
                        // lines' RGB, high voltage or low temperature the second colour, otherwise
                        // white. All three share the same 0x80 alpha.
                        if (((CustomColumnSeries)PlotModel.Series[0]).GetValidItems().Count > i)
                        {
                            ((CustomColumnSeries)PlotModel.Series[0]).GetValidItems()[i].Color = OxyColor.Parse(isBlockingVoltage ? "#80FF675C" : isHighVoltage ? "#80FFD633" : "#80FFFFFF");
                            ((CustomColumnSeries)PlotModel1.Series[0]).GetValidItems()[i].Color = OxyColor.Parse(isHighTemp ? "#80FF675C" : isLowTemp ? "#80FFD633" : "#80FFFFFF");
                        }

                        // A non-numeric reading leaves the column's previous value and is kept out
                        // of the min/max.
                        if (REPEI.Helpers.Helpers.IsNumber(AOS[i * coefficientPlot]))
                        {
                            ((CustomColumnSeries)PlotModel.Series[0]).GetValidItems()[i].Value = AOS[i * coefficientPlot];
                            tminU = Math.Min(tminU, AOS[i * coefficientPlot]);
                            tmaxU = Math.Max(tmaxU, AOS[i * coefficientPlot]);
                        }
                        if (REPEI.Helpers.Helpers.IsNumber(AOS[i * coefficientPlot + 1]))
                        {
                            ((CustomColumnSeries)PlotModel1.Series[0]).GetValidItems()[i].Value = AOS[i * coefficientPlot + 1];
                            tminT = Math.Min(tminT, AOS[i * coefficientPlot + 1]);
                            tmaxT = Math.Max(tmaxT, AOS[i * coefficientPlot + 1]);
                        }
                    }
                    // Published only after every column is processed, so bindings see one
                    // consistent set per pass.
                    MinValueT = tminT;
                    MaxValueT = tmaxT;
                    MinValueU = tminU;
                    MaxValueU = tmaxU;
                }
                // Runs even when the port is closed, so the charts still redraw.
                PlotModel.InvalidatePlot(true);
                PlotModel1.InvalidatePlot(true);

            return true;
        }

        /// <summary>
        /// Adds nothing to the base update.
        /// </summary>
        public override void UpdateCurrentModel(CancellationToken cancellationToken)
        {
            base.UpdateCurrentModel(cancellationToken);

        }

        /// <summary>
        /// Builds one chart with countAkb zero-valued columns labelled 1 to countAkb; labelFormat
        /// formats the column labels.
        /// </summary>
        public PlotModel ColumnSeries(int countAkb, string labelFormat)
        {

            PlotModel pm = new PlotModel
            {
                LegendOrientation = LegendOrientation.Horizontal,
                LegendPlacement = LegendPlacement.Outside,
                LegendPosition = LegendPosition.BottomCenter,
                LegendBorderThickness = 0,
            };

            CustomColumnSeries columnSeries = new CustomColumnSeries
            {
                Title = "",
                StrokeColor = OxyColors.Gray,
                StrokeThickness = 1,
                ColumnWidth = 1,
                LabelPlacement = LabelPlacement.Base,
                LabelMargin = 25,
                LabelFormatString = labelFormat,
            };

            LineSeries lineSeriesMax = new LineSeries
            {
                LineStyle = LineStyle.Dash,
                Color = OxyColor.FromRgb(255, 103, 92),

            };
            LineSeries lineSeriesMin = new LineSeries
            {
                LineStyle = LineStyle.Dash,
                Color = OxyColor.FromRgb(255, 103, 92),
            };
            // The extra points at -1 and countAkb stretch this line past the edge columns.
            // UpdateSettings later clears series 1 and 2 and refills them with one point per
            // battery.
            lineSeriesMax.Points.Add(new DataPoint(-1, 0));
            lineSeriesMax.Points.Add(new DataPoint(countAkb, 0));
            for (int i = 0; i < countAkb; i++)
            {
                // This initial colour lasts only until the first UpdateData pass recolours the
                // column.
                columnSeries.Items.Add(new ColumnItem { Value = 0, Color = OxyColor.Parse("#b0fff444") });
                lineSeriesMax.Points.Add(new DataPoint(i, 0));
                lineSeriesMin.Points.Add(new DataPoint(i, 0));
            }

            CustomCategoryAxis axisHg = new CustomCategoryAxis
            {
                Position = AxisPosition.Bottom,
                MajorGridlineThickness = 1,
                MajorGridlineStyle = LineStyle.Automatic,
                MajorGridlineColor = OxyColor.Parse("#38CECECE"),
                MinorGridlineThickness = 1,
                MinorGridlineStyle = LineStyle.Automatic,
                MinorGridlineColor = OxyColor.Parse("#38CECECE"),
                MajorTickSize = 0,
                Key = "ValAxis",
                Font = "Segoe UI Semibold",
                FontSize = 14,
            };
            for (int i = 0; i < countAkb; i++)
            {
                axisHg.Labels.Add((i + 1).ToString());
            }

            // Padding leaves 20% headroom above the tallest column and 5% below the lowest.
            LinearAxis axisVerticalG = new LinearAxis
            {
                Position = AxisPosition.Right,
                MinimumPadding = 0.05,
                MaximumPadding = 0.20,
                MajorGridlineThickness = 1,
                MajorGridlineStyle = LineStyle.Automatic,
                MajorGridlineColor = OxyColor.Parse("#38CECECE"),
                MinorGridlineThickness = 1,
                MinorGridlineStyle = LineStyle.Automatic,
                MinorGridlineColor = OxyColor.Parse("#38CECECE"),
                MajorTickSize = 0,
                FontSize = 14,
            };
            // Add order fixes the indices cast elsewhere: 0 is the columns, 1 and 2 the dashed
            // bound lines.
            pm.Series.Add(columnSeries);
            pm.Series.Add(lineSeriesMax);
            pm.Series.Add(lineSeriesMin);
            pm.Axes.Add(axisHg);
            pm.Axes.Add(axisVerticalG);
            pm.PlotAreaBorderColor = OxyColor.Parse("#44CECECE");
            pm.TextColor = OxyColor.Parse("#ffffff");
            pm.TitleColor = OxyColor.Parse("#116699");
            return pm;
        }


    }
}
