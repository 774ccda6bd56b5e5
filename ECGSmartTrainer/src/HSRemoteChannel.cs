using System;

namespace ECGSmartTrainer;

/// <summary>
/// Byte codes sent to the device; the trailing comment gives each command's parameter size in
/// bytes.
/// </summary>
public enum HardShellCommand : byte {
    ReadDeviceInformation = 0,      // 0, YES
    ReadDeviceStatus = 1,           // 0, YES
    ReadComponentsStatus = 2,       // 0, YES
    ImpedanceMode = 3,               // 1, YES
    MonitoringMode = 4,             // 1, YES
    ReadStatistics = 6,             // 0, YES
    FlashRead = 7,                  // 4(!), YES
    FlashWrite = 8,                 // >4(!), YES
    I2CRead = 9,                    // 2, NO
    PowerOff = 10,                  // 0, YES
    BootloaderMode = 11,            // 0, YES
    FirmwareUpdateMode = 12,        // 0, YES
    FirmwareWrite = 13,             // 4 + [1..FlashPageSize - 4], YES
    FirmwareRead = 14,              // 2, YES
    Vibration = 15,                 // 2, YES*

    /// <summary>
    /// Codes from 253 to 255 label frames sent by the device rather than commands.
    /// </summary>
    ImpedanceData = 253,
    Error = 254,
    MonitoringData = 255
}

public enum HardShellCommandResult : byte
{
    OK = 0,                         // Success
    WrongCommandCode = 1,           // Wrong command code
    WrongCommandDataSize = 2,       // Wrong command data size
    WrongCommandData = 3,           // Wrong command data
    WrongDeviceStateForCommand = 4, // Command can not be executed in the current device state
    HardwareError = 5,              // Hardware error
    ProtocolNotSupported = 6,       // Current protocol version is not supported
    Busy = 7,                       // Busy
}

/// <summary>
/// Each bit marks a broken electrode and the bits can be combined.
/// </summary>
[Flags]
public enum HSBreaks : ushort
{
    CH1Pos = 0x1, CH1Neg = 0x2, CH2Pos = 0x4, CH2Neg = 0x8
}
