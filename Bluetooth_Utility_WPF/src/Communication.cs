/*
 * Opens a port, reads the printer's firmware information, and sorts the outcome into
 * CheckFirmwareInformationResult. The port is released in finally whenever it was obtained, even
 * after a failed read. A PortException leaves the out dictionary null, while any other result
 * returns the dictionary that was read. This method never returns Unknown.
 */
using System.Collections.Generic;

namespace Bluetooth_Utility_WPF
{
    public enum CheckFirmwareInformationResult
    {
        Unknown,
        OK,
        NotSupport,
        CommunicationError,
    }

    public static class Communication
    {
        /// <summary>
        /// ファームウェア情報を取得し、対応機種かどうかを判断する。
        /// 進捗ウィンドウのワーカースレッドで呼ばれるため、画面には触れない。
        /// </summary>
        public static CheckFirmwareInformationResult CheckFirmwareInformation(string portName, string portSettings, int timeoutMilliseconds, out Dictionary<string, string> firmwareInformation)
        {
            firmwareInformation = null;
            MivaDex.StarIO.IPort port = null;
            try
            {
                port = MivaDex.StarIO.Factory.I.GetPort(portName, portSettings, timeoutMilliseconds);
                firmwareInformation = port.GetFirmwareInformation();
            }
            catch (MivaDex.StarIO.PortException)
            {
                return CheckFirmwareInformationResult.CommunicationError;
            }
            finally
            {
                if (port != null)
                {
                    MivaDex.StarIO.Factory.I.ReleasePort(port);
                }
            }

            string modelName;
            // A reply without the model name key or the firmware version key counts as a
            // communication error, not as an unsupported model.
            if (!firmwareInformation.TryGetValue(Constants.FIRMWARE_INFORMATION_MODEL_NAME_KEY, out modelName) ||
                !firmwareInformation.ContainsKey(Constants.FIRMWARE_INFORMATION_FIRMWARE_VERSION_KEY))
            {
                return CheckFirmwareInformationResult.CommunicationError;
            }
            // A model is supported when its name starts with one of the three prefixes; the
            // firmware version is only required to be present.
            if (!modelName.StartsWith(Constants.MODEL_NAME_PREFIX_SML) &&
                !modelName.StartsWith(Constants.MODEL_NAME_PREFIX_MCPRINT) &&
                !modelName.StartsWith(Constants.MODEL_NAME_PREFIX_POP10))
            {
                return CheckFirmwareInformationResult.NotSupport;
            }
            return CheckFirmwareInformationResult.OK;
        }
    }
}
