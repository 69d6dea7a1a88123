/*
 * Modbus function codes mapped to their standard numeric values, plus a two-state coil enum.
 */
namespace Calrebex.Module.ProtocolServer.ModbusCom
{

    public enum ModbusFunctionCode
    {
        ReadCoil = 0x01,
        ReadDiscreteInput = 0x02,
        WriteSingleCoil = 0x05,
        WriteMultipleCoils = 0x0F,

        ReadMultipleRegisters = 0x03,
        ReadInputRegister = 0x04,
        WriteSingleRegister = 0x06,
        WriteMultipleRegisters = 0x10,

        ReadWriteMultipleRegisters = 0x17,
        MaskWriteRegister = 0x16,
        ReadFileRecord = 0x14,
        WriteFileRecord = 0x15,

        ReadDeviceID = 0x2B
    }

    public enum CoilStatus
    {
        /// <summary>
        /// With default numbering, ON is 0 and OFF is 1.
        /// </summary>
        ON,
        OFF
    }
}
