using ModbusLib.ModbusClient.MemoryMapDevice.Param;
using ModbusLib.ModbusClient.MemoryMapDevice.Param.Journal;
using Modbus.MemoryMap.MemoryMapDevice;
using REPEI.Model;
using REPEI.ModelView.Calibration;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace REPEI.Helpers
{
    /// <summary>
    /// Turns signal indexes into resource keys and reads the localized strings from the application
    /// resources.
    /// </summary>
    public static class DictionaryHelpers
    {
        /// <summary>
        /// Метод переводит номер дискретного сигнала в ключ словаря форматного ввода для соответствующего дискретного сигнала
        /// </summary>
        /// <param name="idx">Номер дискретного сигнала</param>
        /// <returns>Ключ в словаре форматного ввода</returns>
        public static string IdxToKeyBos(int idx)
        {
            // An index that is not an enum member gives its digits, which fail the length check
            // and return null. The first 10 characters are dropped, so the final underscore stays:
            // "KIWI_BOSID_ABC" becomes "m_strBos_abc".
            string tempStr = ((kiwi_BinaryOutputSignalID)idx).ToString();
            if (tempStr.Length > "KIWI_BOSID_".Length - 1)
            {
                return "m_strBos" + tempStr.Remove(0, "KIWI_BOSID_".Length - 1).ToLowerInvariant();
            }
            return null;
        }

        /// <summary>
        /// Метод переводит номер дискретного сигнала ПО ВВ в ключ словаря форматного ввода для соответствующего дискретного сигнала
        /// </summary>
        /// <param name="idx">Номер дискретного сигнала</param>
        /// <returns>Ключ в словаре форматного ввода</returns>
        public static string IdxToKeyPo(int idx)
        {
            // The same 10-character cut is applied to this enum's names, whatever their actual
            // prefix.
            string tempStr = ((kiwi_FaultDetectorBinaryOutputSignalID)idx).ToString();
            if (tempStr.Length > "KIWI_BOSID_".Length - 1)
            {
                return "m_strBos" + tempStr.Remove(0, "KIWI_BOSID_".Length - 1).ToLowerInvariant();
            }
            return null;
        }

        /// <summary>
        /// Метод переводит номер дискретного сигнала АЖ в ключ словаря форматного ввода для соответствующего дискретного сигнала
        /// </summary>
        /// <param name="idx">Номер дискретного сигнала</param>
        /// <returns>Ключ в словаре форматного ввода</returns>
        public static string IdxToKeyJS(int idx)
        {
            // "IJS_".Length - 1 is 3, so "IJS_X" becomes "m_strBos_x". Names of 3 characters or
            // fewer give null.
            string tempStr = ((IdEventJournalSignalization)idx).ToString();
            if (tempStr.Length > "IJS_".Length - 1)
            {
                return "m_strBos" + tempStr.Remove(0, "IJS_".Length - 1).ToLowerInvariant();
            }
            return null;
        }

        /// <summary>
        /// Метод возвращает имя дискретного сигнала
        /// </summary>
        /// <param name="idx">Номер дискретного сигнала</param>
        /// <returns>Имя сигнала</returns>
        public static string IdxToNameBos(int idx)
        {
            // A missing key or a non-string resource yields null (Resources[null] would throw).
            return IdxToKeyBos(idx) is string key ? Application.Current.Resources[key] as string : null;
        }

        /// <summary>
        /// Метод возвращает имя дискретного сигнала аварий АЖ
        /// </summary>
        /// <param name="idx">Номер дискретного сигнала</param>
        /// <returns>Имя сигнала</returns>
        public static string IdxToNameJS(this int idx)
        {
            // An id the enum does not name has no key and gives null (Resources[null] would throw).
            return IdxToKeyJS(idx) is string key ? Application.Current.Resources[key] as string : null;
        }

        /// <summary>
        /// Units are matched as exact strings. Unknown units are returned unchanged, and a missing
        /// resource gives null.
        /// </summary>
        public static string DimeshionToLangDimenshion(string dim)
        {
            string outDim = dim;
            switch (dim)
            {
                // Both the Latin and the Cyrillic letter map to seconds.
                case "c":
                case "с":
                    outDim = Application.Current.Resources["m_strSeconds"] as string;
                    break;
                case "В":
                    outDim = Application.Current.Resources["m_strVolt"] as string;
                    break;
                case "А":
                    outDim = Application.Current.Resources["m_strAmpere"] as string;
                    break;
                case "°C":
                    outDim = Application.Current.Resources["m_strCelsii"] as string;
                    break;
                case "мин":
                    outDim = Application.Current.Resources["m_strMinute"] as string;
                    break;
                case "А*ч":
                    outDim = Application.Current.Resources["m_strAmpereHour"] as string;
                    break;
                case "ед.АЦП":
                    outDim = Application.Current.Resources["m_strEdAdc"] as string;
                    break;
                case "мВ/°C":
                    outDim = Application.Current.Resources["m_strMilivoltCelsii"] as string;
                    break;
            }
            return outDim;
        }

    }
}
