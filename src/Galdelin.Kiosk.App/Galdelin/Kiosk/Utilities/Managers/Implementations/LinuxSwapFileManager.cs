/*
 * Brings /swapfile to a requested size in MB by running shell commands, mostly through
 * CmdCommand's sudo pipe. EnsureSwapFileSizeAsync first compares the file's current size with the
 * target. It then reads `swapon --show` to learn whether a swap partition is active and what its
 * highest priority is. Next it switches off and deletes any old file, and checks that free space
 * on / covers the new size plus a 200 MB margin. It creates the file with fallocate or dd, formats
 * it with mkswap and enables it. When a partition exists the file gets a lower priority than the
 * partition, and with persist set a matching /etc/fstab line is appended if none exists yet.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Galdelin.Kiosk.Utilities.Managers.Implementations
{
    /// <summary>
    /// Керує swap-файлом (/swapfile) — запобігає перезапису swap-розділу.
    /// </summary>
    public class LinuxSwapFileManager : ISwapFileManager
    {
        private readonly ILogger<LinuxSwapFileManager> _logger;
        private const string SwapFilePath = "/swapfile";
        /// <summary>
        /// Safety margin in MB that must stay free on / beyond the requested swap size; with sizeMb
        /// 1024 the root filesystem needs at least 1224 MB available after the old file is removed.
        /// </summary>
        private const int AdditionalSpace = 200; // MB запасу у /

        public LinuxSwapFileManager(ILogger<LinuxSwapFileManager> logger)
        {
            // Fails at construction, so later logging calls never meet a null logger.
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        #region PreStart

        /// <summary>
        /// Runs EnsureSwapFileSizeAsync with forceReplace off on a thread-pool task and returns
        /// that task without awaiting it, so the caller decides whether to wait. Cancellation by
        /// the given token is logged as a warning and ends the task normally. Any other exception
        /// is logged and rethrown, which leaves the returned task faulted. If the token is already
        /// cancelled before the work starts, Task.Run hands back a cancelled task instead.
        /// </summary>
        public async Task<Task> StartEnsureSwapTaskAsync(int sizeMb, bool persist = true, CancellationToken token = default)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await EnsureSwapFileSizeAsync(sizeMb, persist, forceReplace: false, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (token.IsCancellationRequested)
                {
                    _logger.LogWarning("Операція зміни swap була скасована.");
                }
                catch (Exception ex)
                {
                    // An OperationCanceledException that was not caused by this token also ends up
                    // here and is rethrown.
                    _logger.LogError(ex, "Помилка при зміні swap.");
                    throw;
                }
            }, token);
        }

        /// <summary>
        /// Returns false when /swapfile already has exactly sizeMb MB, is active and forceReplace is
        /// off, and true once the file has been switched on at that size. A lack of disk space, a
        /// failed creation or a file that is not active after swapon throws
        /// InvalidOperationException. The comparison uses only the file's size from stat, not the
        /// kernel's total swap, so a partition never counts towards sizeMb. Both branches delete
        /// the old file before measuring free space, because its blocks would otherwise count
        /// against the new file.
        /// </summary>
        public async Task<bool> EnsureSwapFileSizeAsync(int sizeMb, bool persist = true, bool forceReplace = false, CancellationToken token = default)
        {
            // Zero or negative sizes are rejected before any command runs.
            if (sizeMb <= 0) throw new ArgumentOutOfRangeException(nameof(sizeMb));

            _logger.LogInformation("Перевірка поточного розміру swap (в МБ)...");
            // Whole megabytes, rounded down: a file of 1023.9 MB reads as 1023, so with a 1024
            // target it is recreated.
            var currentMb = await GetSwapFileSizeMbAsync(token).ConfigureAwait(false); // вимірюємо в MB
            _logger.LogInformation("Поточний swap: {CurrentMb} MB, бажаний: {DesiredMb} MB", currentMb, sizeMb);

            // A missing file reads as 0, which never equals a positive sizeMb, so a missing file
            // always goes on to creation.
            if (currentMb == sizeMb && !forceReplace && await IsSwapFileActiveAsync(token).ConfigureAwait(false))
            {
                _logger.LogInformation("Розмір swap відповідає бажаному. Змін не потрібно.");
                return false;
            }

            _logger.LogInformation("Починаю операцію зі swap-файлом до {DesiredMb} MB...", sizeMb);

            // Визначимо, чи є swap-розділ(и) і їхній максимальний priority
            var (hasPartition, maxPartitionPrio) = await GetSwapPartitionInfoAsync(token).ConfigureAwait(false);

            // Taken only when a partition is active and forceReplace is false. The else branch
            // covers the no-partition case and also forceReplace with a partition, where a lower
            // priority is still applied after creation.
            if (hasPartition && !forceReplace)
            {
                // Якщо користувач НЕ указав forceReplace — НЕ ВИМИКАЄМО РОЗДІЛ.
                _logger.LogInformation("Знайдено swap-розділ. Не вимикаю розділ. Створюю/оновлюю swap-файл з нижчим пріоритетом.");
                // Визначаємо пріоритет для файлу: нижчий за partition.
                // В swapon: більший priority => має пріоритет використання. Щоб файл був менш бажаним — даємо нижчий priority.
                // Якщо partition не має пріоритету (sw без pri), то даємо -3.
                int filePrio = (maxPartitionPrio == int.MinValue) ? -3 : (maxPartitionPrio - 1);
                // clamp range (typical pri range -1..32767 but keep it small)
                filePrio = Math.Max(-100, Math.Min(100, filePrio));

                // Якщо файл вже існує і має потрібний розмір — просто включимо його з пріоритетом (не буде зайвих дій)
                var existingMb = await GetFileSizeMbAsync("/swapfile", token).ConfigureAwait(false);
                if (existingMb == sizeMb)
                {
                    _logger.LogInformation("/swapfile вже має потрібний розмір {SizeMb} MB. Встановлюю пріоритет {Prio} і вмикаю файл.", sizeMb, filePrio);
                    await RunSudoAsync($"swapon --priority {filePrio} {SwapFilePath}", token).ConfigureAwait(false);
                    if (persist) await EnsureFstabHasSwapEntryWithPriorityAsync(filePrio, token).ConfigureAwait(false);
                    if (!await IsSwapFileActiveAsync(token).ConfigureAwait(false)) throw new InvalidOperationException("Не вдалося увімкнути swap-файл.");
                    return true;
                }

                // Для безпеки при недостатньому місці — спочатку вимикаємо існуючий /swapfile (якщо він існує),
                // щоб звільнити місце для перевірки та майбутнього створення.
                if (existingMb > 0)
                {
                    // The file is switched off before rm, so an active swap area is never deleted
                    // while the kernel still uses it.
                    _logger.LogInformation("Вимикаю існуючий /swapfile перед видаленням.");
                    await RunSudoAsync("swapoff /swapfile", token).ConfigureAwait(false);

                    _logger.LogInformation("Видаляю старий /swapfile для звільнення місця (перед перевіркою вільного місця).");
                    await RunSudoAsync("rm -f /swapfile", token).ConfigureAwait(false);
                }

                // Тепер — перевіряємо місце на локальному диску '/'
                var availAfterMb = await GetAvailableDiskSpaceMbAsync("/", token).ConfigureAwait(false);
                _logger.LogDebug("Вільне місце на диску (root) після видалення: {AvailMb} MB", availAfterMb);
                // Example: with sizeMb 2048 at least 2248 MB must be free. With 2200 MB available
                // this throws, and no /swapfile is left, because the old one is already gone.
                if (availAfterMb < sizeMb + AdditionalSpace)
                    throw new InvalidOperationException($"Після видалення старого swap-файлу недостатньо місця на диску для створення swap: потрібно ~{sizeMb} MB, доступно {availAfterMb} MB");

                // Тепер створюємо файл: fallocate -> dd
                var created = await CreateAndEnableSwapFileWithPriorityAsync(sizeMb, filePrio, persist, token).ConfigureAwait(false);
                // CreateAndEnableSwapFileWithPriorityAsync returns false when the file could not be
                // created or is not active after swapon; chmod, mkswap and swapon results are only
                // logged by RunSudoAsync, so a failure of any of them shows only in that last check.
                if (!created) throw new InvalidOperationException("Не вдалося створити/увімкнути swap-файл.");
                _logger.LogInformation("Swap-файл створено і увімкнено з пріоритетом {Prio}.", filePrio);
                return true;
            }
            else
            {
                // Нема розділу або вказано forceReplace — перезаписуємо файл; розділ НЕ вимикаємо.
                _logger.LogInformation("Немає swap-розділу або вказано forceReplace. Перезаписую/створюю swap-файл (без вимикання розділів).");

                // Перед створенням файлу — вимикаємо і видаляємо лише swap-файл (лише якщо він існує).
                // Це повертає вільне місце на диску і дозволяє перевірити достатність простору.
                var existingMbForReplace = await GetFileSizeMbAsync("/swapfile", token).ConfigureAwait(false);
                // An existing file is switched off and removed. Otherwise rm -f still runs; it
                // succeeds whether or not the path exists, and it clears a file too small to
                // register as 1 MB.
                if (existingMbForReplace > 0)
                {
                    _logger.LogInformation("Вимикаю існуючий /swapfile перед видаленням.");
                    await RunSudoAsync("swapoff /swapfile", token).ConfigureAwait(false);

                    _logger.LogInformation("Видаляю старий /swapfile для звільнення місця (перед перевіркою вільного місця).");
                    await RunSudoAsync("rm -f /swapfile", token).ConfigureAwait(false);
                }
                else
                {
                    // Якщо файл відсутній — просто видаляємо, щоб забезпечити чистий стан.
                    await RunSudoAsync("rm -f /swapfile", token).ConfigureAwait(false);
                }

                // Тепер перевіряємо доступне місце після видалення
                var availAfter = await GetAvailableDiskSpaceMbAsync("/", token).ConfigureAwait(false);
                _logger.LogDebug("Вільне місце після видалення старого файлу: {AvailMb} MB", availAfter);
                // Same 200 MB margin as in the partition branch, measured after the old file is
                // gone.
                if (availAfter < sizeMb + AdditionalSpace)
                {
                    throw new InvalidOperationException($"Після видалення старого swap-файлу недостатньо місця: потрібно ~{sizeMb} MB, доступно {availAfter} MB");
                }

                // Створюємо файл (fallocate або dd)
                var createOk = await CreateSwapFileAsync(sizeMb, token).ConfigureAwait(false);
                // False means neither fallocate nor dd left a non-empty file; the throw happens
                // before chmod or mkswap touch the path.
                if (!createOk)
                {
                    _logger.LogError("Не вдалося створити swap файл.");
                    throw new InvalidOperationException("Failed to create swap file");
                }

                // Налаштовуємо дозволи та ініціалізуємо swap
                await RunSudoAsync("chmod 600 /swapfile", token).ConfigureAwait(false);
                await RunSudoAsync("mkswap /swapfile", token).ConfigureAwait(false);

                // Якщо є розділ (partition) — поставимо файл з пріоритетом меншим ніж partition,
                // інакше — просто swapon без вказівки пріоритету.
                if (hasPartition)
                {
                    // Example: partitions at -2 and 5 give maxPartitionPrio 5, so filePrio is 4. A
                    // partition whose PRIO did not parse leaves int.MinValue and yields -3. The
                    // clamp keeps the value within -100..100, so a partition at 500 gives 100.
                    int filePrio = (maxPartitionPrio == int.MinValue) ? -3 : (maxPartitionPrio - 1);
                    filePrio = Math.Max(-100, Math.Min(100, filePrio));
                    await RunSudoAsync($"swapon --priority {filePrio} {SwapFilePath}", token).ConfigureAwait(false);
                    if (persist) await EnsureFstabHasSwapEntryWithPriorityAsync(filePrio, token).ConfigureAwait(false);
                }
                else
                {
                    // Without --priority the kernel picks the file's priority, and the fstab line
                    // is written without a pri option.
                    await RunSudoAsync("swapon /swapfile", token).ConfigureAwait(false);
                    if (persist) await EnsureFstabHasSwapEntryAsync(token).ConfigureAwait(false);
                }

                if (!await IsSwapFileActiveAsync(token).ConfigureAwait(false)) throw new InvalidOperationException("Не вдалося увімкнути swap-файл.");
                _logger.LogInformation("Swap-файл створено/оновлено до {DesiredMb} MB.", sizeMb);
                return true;
            }
        }

        #endregion

        #region GetInfo

        /// <summary>
        /// Reads /swapfile's size in bytes with stat and converts it to whole MB, rounding down.
        /// The `|| true` keeps the shell's exit status zero when stat fails, so a missing file
        /// arrives as empty stdout and yields 0, while stat's message is only logged. Output that
        /// does not parse also yields 0.
        /// </summary>
        public async Task<int> GetSwapFileSizeMbAsync(CancellationToken token = default)
        {
            var (stdout, stderr) = await CmdCommand.RunCmdCommandAsync("stat -c '%s' /swapfile || true", false, token).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(stderr))
                _logger.LogDebug("GetSwapFileSizeMbAsync stderr: {Err}", stderr.Trim());

            if (string.IsNullOrWhiteSpace(stdout))
            {
                _logger.LogDebug("/swapfile не знайдено або stat не повернув результат.");
                return 0;
            }

            // Example: 536870912 bytes gives 512 MB, while 1048575 bytes gives 0, the same result
            // as a missing file.
            if (long.TryParse(stdout.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var bytes))
            {
                // перетворюємо в MB: 1 MB = 1048576 байт
                return (int)(bytes / (1024 * 1024));
            }

            _logger.LogWarning("Неочікуваний формат stat output для /swapfile: {Out}", stdout.Trim());
            return 0;
        }

        /// <summary>
        /// Reports total active swap from SwapTotal in /proc/meminfo, which counts every swap area,
        /// partitions included. awk prints the second field, the value in kB, so 2097148 kB becomes
        /// 2047 MB after integer division.
        /// </summary>
        public async Task<int> GetCurrentSwapSizeMbAsync(CancellationToken token = default)
        {
            var (stdout, stderr) = await CmdCommand.RunCmdCommandAsync("grep SwapTotal /proc/meminfo | awk '{print $2}'", false, token).ConfigureAwait(false);

            if (!string.IsNullOrWhiteSpace(stderr))
                _logger.LogWarning("GetCurrentSwapSizeMbAsync stderr: {Stderr}", stderr.Trim());

            if (string.IsNullOrWhiteSpace(stdout))
            {
                _logger.LogDebug("Не вдалося прочитати SwapTotal з /proc/meminfo.");
                return 0;
            }

            // A kB value above int.MaxValue fails to parse and falls through to the 0 result.
            if (int.TryParse(stdout.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var kb))
            {
                return kb / 1024; // KB -> MB
            }

            _logger.LogWarning("Неочікуваний формат SwapTotal: {Output}", stdout.Trim());
            return 0;
        }

        /// <summary>
        /// Returns the space on the filesystem holding path that df reports as available, in whole
        /// MB. -B1 makes df print bytes, and tail -1 drops the header line, leaving a single
        /// number. The path is single-quoted for the shell. An empty or null path makes df list
        /// every mounted filesystem, and tail keeps only the last one.
        /// </summary>
        public async Task<int> GetAvailableDiskSpaceMbAsync(string path = "/", CancellationToken token = default)
        {
            var quotedPath = string.IsNullOrEmpty(path) ? string.Empty : QuoteForShell(path);
            var (stdout, stderr) = await CmdCommand.RunCmdCommandAsync($"df --output=avail -B1 {quotedPath} | tail -1", false, token).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(stderr))
                _logger.LogDebug("GetAvailableDiskSpaceMbAsync stderr: {Err}", stderr.Trim());

            if (string.IsNullOrWhiteSpace(stdout)) return 0;

            if (long.TryParse(stdout.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var bytes))
            {
                // Integer division truncates: 5368709120 bytes becomes 5120 MB.
                return (int)(bytes / (1024 * 1024));
            }

            _logger.LogWarning("Неочікуваний формат df output: {Out}", stdout.Trim());
            return 0;
        }

        /// <summary>
        /// Same stat-and-truncate logic as GetSwapFileSizeMbAsync, but for any path, which is
        /// quoted before it reaches the shell. A null, empty or blank path throws
        /// ArgumentNullException; missing files and files under 1 MB both return 0.
        /// </summary>
        public async Task<int> GetFileSizeMbAsync(string path, CancellationToken token = default)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));

            var (stdout, stderr) = await CmdCommand.RunCmdCommandAsync($"stat -c '%s' {QuoteForShell(path)} || true", false, token).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(stderr))
                _logger.LogDebug("GetFileSizeMbAsync stderr: {Err}", stderr.Trim());

            if (string.IsNullOrWhiteSpace(stdout))
            {
                _logger.LogDebug("Файл не знайдено або stat не повернув результат: {Path}", path);
                return 0;
            }

            if (long.TryParse(stdout.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var bytes))
            {
                return (int)(bytes / (1024 * 1024));
            }

            _logger.LogWarning("Неочікуваний формат stat output для {Path}: {Out}", path, stdout.Trim());
            return 0;
        }

        #endregion

        #region Private

        /// <summary>
        /// Reports whether any active swap area is a partition, and the highest priority among
        /// those that are. A row counts when TYPE is partition or NAME starts with /dev/. Rows with
        /// fewer than three fields are skipped. A PRIO that does not parse stays int.MinValue,
        /// which callers turn into -3. With no swap active, `|| true` keeps the command successful,
        /// and the empty output returns (false, int.MinValue).
        /// </summary>
        private async Task<(bool hasPartition, int maxPriority)> GetSwapPartitionInfoAsync(CancellationToken token = default)
        {
            // printing: NAME TYPE PRIO — скажімо "/dev/sda2 partition -2"
            var (stdout, stderr) = await RunSudoAsyncWithResult("swapon --show=NAME,TYPE,PRIO --noheadings || true", token).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(stderr))
                _logger.LogDebug("GetSwapPartitionInfoAsync stderr: {Err}", stderr.Trim());

            if (string.IsNullOrWhiteSpace(stdout))
            {
                return (false, int.MinValue);
            }

            int maxPrio = int.MinValue;
            bool has = false;
            var lines = stdout.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 3)
                {
                    var name = parts[0];
                    var type = parts[1];
                    if (!int.TryParse(parts[2], out var prio)) prio = int.MinValue;
                    // вважаємо за swap partition якщо type == partition або name looks like /dev/ (простий heuristik)
                    if (type.Equals("partition", StringComparison.OrdinalIgnoreCase) || name.StartsWith("/dev/"))
                    {
                        has = true;
                        // Example: rows at priorities -2 and 10 leave maxPrio 10. The row for
                        // /swapfile itself has TYPE file and no /dev/ prefix, so it never counts.
                        if (prio > maxPrio) maxPrio = prio;
                    }
                }
            }

            return (has, maxPrio);
        }

        /// <summary>
        /// Reports whether /swapfile is listed among the active swap areas.
        /// </summary>
        private async Task<bool> IsSwapFileActiveAsync(CancellationToken token)
        {
            var (stdout, _) = await RunSudoAsyncWithResult("swapon --show=NAME --noheadings || true", token).ConfigureAwait(false);
            return stdout.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(l => l.Trim() == SwapFilePath);
        }

        /// <summary>
        /// Tries fallocate first and treats empty stderr as success, returning true without
        /// checking the size. Otherwise dd writes sizeMb blocks of 1 MiB of zeros, for example
        /// count=1024 for 1024 MB. That result is judged by stat alone: true when the file exists
        /// with more than zero bytes, false when stat reports an error or prints zero or
        /// non-numeric text.
        /// </summary>
        private async Task<bool> CreateSwapFileAsync(int sizeMb, CancellationToken token)
        {
            // 1) Спроба fallocate з sudo
            var fallocateCmd = $"fallocate -l {sizeMb}M {SwapFilePath}";
            var (out1, err1) = await RunSudoAsyncWithResult(fallocateCmd, token).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(err1))
            {
                _logger.LogDebug("fallocate успішно створив файл: {Out}", out1?.Trim());
                return true;
            }

            _logger.LogWarning("fallocate не спрацював або повернув помилку: {Err}. Спроба dd...", err1.Trim());
            // 2) fallback: dd
            var ddCmd = $"dd if=/dev/zero of={SwapFilePath} bs=1M count={sizeMb} status=none";
            var (out2, err2) = await RunSudoAsyncWithResult(ddCmd, token).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(err2)) _logger.LogDebug("dd stderr: {Err}", err2.Trim());

            // перевірка розміру в байтах
            var (statOut, statErr) = await RunSudoAsyncWithResult("stat -c '%s' /swapfile", token).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(statErr))
            {
                _logger.LogWarning("stat помилка: {Err}", statErr.Trim());
                return false;
            }

            if (long.TryParse(statOut.Trim(), out var bytes) && bytes > 0)
            {
                _logger.LogDebug("Файл створено, розмір байт: {Bytes}", bytes);
                return true;
            }

            _logger.LogWarning("Файл swap не створено або має нульовий розмір.");
            return false;
        }

        /// <summary>
        /// Runs the steps for the partition branch in order: create the file, restrict it to mode
        /// 600, format it with mkswap and enable it at the given priority. With persist set, it
        /// also adds the fstab line carrying that priority. A failed creation, or a file that is
        /// not active after swapon, returns false.
        /// </summary>
        private async Task<bool> CreateAndEnableSwapFileWithPriorityAsync(int sizeMb, int priority, bool persist, CancellationToken token)
        {
            // create file first
            var created = await CreateSwapFileAsync(sizeMb, token).ConfigureAwait(false);
            if (!created) return false;

            await RunSudoAsync("chmod 600 /swapfile", token).ConfigureAwait(false);
            await RunSudoAsync("mkswap /swapfile", token).ConfigureAwait(false);

            await RunSudoAsync($"swapon --priority {priority} {SwapFilePath}", token).ConfigureAwait(false);

            if (persist)
            {
                await EnsureFstabHasSwapEntryWithPriorityAsync(priority, token).ConfigureAwait(false);
            }

            return await IsSwapFileActiveAsync(token).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds the fstab line without a pri option, for the case where no partition is active.
        /// </summary>
        private async Task EnsureFstabHasSwapEntryAsync(CancellationToken token)
        {
            await EnsureFstabHasSwapEntryWithPriorityAsync(null, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Appends "/swapfile none swap sw[,pri=N] 0 0" to /etc/fstab unless some line already
        /// starts with the path; priority -3, for example, gives "sw,pri=-3". An existing line is
        /// left as it is, even when its options differ from the requested priority. Wrapping echo
        /// in bash -lc makes the &gt;&gt; redirection part of the command sudo runs, so the
        /// root-owned file is written with sudo's privileges.
        /// </summary>
        private async Task EnsureFstabHasSwapEntryWithPriorityAsync(int? priority, CancellationToken token)
        {
            // The pattern is anchored at line start and needs whitespace after the path, so
            // commented-out lines and paths such as /swapfile2 do not match.
            var grepCmd = $"grep -E \"^{EscapeForGrep(SwapFilePath)}\\s+\" /etc/fstab || true";
            var (stdout, stderr) = await RunSudoAsyncWithResult(grepCmd, token).ConfigureAwait(false);

            if (!string.IsNullOrWhiteSpace(stdout))
            {
                _logger.LogDebug("/etc/fstab вже містить запис для swap: {Line}", stdout.Trim());
                return;
            }

            _logger.LogInformation("Додаю запис для swap у /etc/fstab (лише для файлу)...");
            var extra = priority.HasValue ? $",pri={priority.Value}" : string.Empty;
            var addLine = $"bash -lc \"echo '{SwapFilePath} none swap sw{extra} 0 0' >> /etc/fstab\"";
            await RunSudoAsync(addLine, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs a command through CmdCommand's sudo pipe and logs its stdout and stderr at Debug
        /// level. Nothing is returned to the caller, so callers go on to the next step whatever the
        /// command did.
        /// </summary>
        private async Task RunSudoAsync(string command, CancellationToken token)
        {
            _logger.LogDebug("▶ Виконую sudo: {Cmd}", command);
            var (out1, err1) = await CmdCommand.RunSudoWithPipeAsync(command, "<sudo-password>", token).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(out1)) _logger.LogDebug("StdOut: {Out}", out1.Trim());
            if (!string.IsNullOrWhiteSpace(err1)) _logger.LogDebug("StdErr: {Err}", err1.Trim());
        }

        /// <summary>
        /// Works like RunSudoAsync but returns stdout and stderr, with null replaced by an empty
        /// string so callers can test and trim them directly.
        /// </summary>
        private async Task<(string stdout, string stderr)> RunSudoAsyncWithResult(string command, CancellationToken token)
        {
            _logger.LogDebug("▶ Виконую sudo (з поверненням): {Cmd}", command);
            var (stdout, stderr) = await CmdCommand.RunSudoWithPipeAsync(command, "<sudo-password>", token).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(stderr)) _logger.LogDebug("Команда повернула stderr: {Err}", stderr.Trim());
            return (stdout ?? string.Empty, stderr ?? string.Empty);
        }

        /// <summary>
        /// Backslash-escapes '/' and '.', so /swapfile becomes \/swapfile in the grep -E pattern;
        /// an unescaped dot would match any character.
        /// </summary>
        private static string EscapeForGrep(string path)
        {
            return path.Replace("/", "\\/").Replace(".", "\\.");
        }

        /// <summary>
        /// Wraps the value in single quotes and turns each embedded quote into '\'' (close, escaped
        /// quote, reopen), so it's becomes 'it'\''s' and the shell sees one literal word.
        /// </summary>
        private static string QuoteForShell(string value)
        {
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        #endregion
    }
}
