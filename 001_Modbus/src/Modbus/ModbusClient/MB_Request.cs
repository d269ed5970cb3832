/*
 * Request kinds sent to client devices, numbered from zero.
 */
namespace Modbus.ModbusClient
{
    // Коды запросов к клиентским устройствам
    public enum MB_Request
    {
        MBR_GET_AOS,
        MBR_GET_AOS_SECONDARY,
        MBR_GET_AOS_UTILITY,
        MBR_GET_BOS,
        MBR_SET_BOS,
        MBR_GET_BIS,
        MBR_GET_RANGE_AOS_SETTINGS,
        MBR_GET_AOS_SETTINGS,
        MBR_GET_AOS_DATA,
        /// <summary>
        /// MBR_COUNT follows the last request, so its value equals the number of requests, nine.
        /// </summary>
        MBR_COUNT
    };
}
