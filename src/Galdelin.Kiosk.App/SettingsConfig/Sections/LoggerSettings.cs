/*
 * Logging options: how many months log files and database log rows are kept, the database logger
 * and its buffer, and the periodic record of the memory in use (interval in hours).
 */
using System;

namespace SettingsConfig.Sections
{
    [Serializable]
    public class LoggerSettings : SettingsSection
    {
        private int _cleanLogsEveryMonthPeriod = 3;
        private int _cleanDbLogsEveryMonthPeriod = 3;
        private bool _dbLoggerEnabled = true;
        private int _dbLoggerBufferSize = 100;
        private bool _enableLogUsedRam;
        private int _logUsedRamInterval = 1;

        public int CleanLogsEveryMonthPeriod { get => _cleanLogsEveryMonthPeriod; set => Set(ref _cleanLogsEveryMonthPeriod, value); }
        public int CleanDbLogsEveryMonthPeriod { get => _cleanDbLogsEveryMonthPeriod; set => Set(ref _cleanDbLogsEveryMonthPeriod, value); }
        public bool DbLoggerEnabled { get => _dbLoggerEnabled; set => Set(ref _dbLoggerEnabled, value); }
        public int DbLoggerBufferSize { get => _dbLoggerBufferSize; set => Set(ref _dbLoggerBufferSize, value); }
        public bool EnableLogUsedRam { get => _enableLogUsedRam; set => Set(ref _enableLogUsedRam, value); }
        public int LogUsedRamInterval { get => _logUsedRamInterval; set => Set(ref _logUsedRamInterval, value); }
    }
}
