/*
 * Runs a database query that arrives as the text of a kiosk command and reports back on it. The
 * first word of the query picks the path: delete, insert and update run through IExecuteQuery and
 * write a row count into the command's ErrorMessage, while select writes the result to a text
 * file, zips it and sends it by e-mail or FTP. The target address is stored in a field during
 * OnExecute and read later by SendFileAsync, so these two must run in that order. Every failure
 * path clears the query result folder through OnException.
 */
using System;
using System.IO;
using Galdelin.Kiosk.Integration.Api;
using Galdelin.Kiosk.Interfaces.KioskServices;
using Galdelin.Kiosk.Processing.SendLog.Utils;
using Interfaces.DB;
using Microsoft.Extensions.Logging;
using Garvifen.BusinessObjects.Kiosk;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Galdelin.Kiosk.Processing.ExecuteQuery;

public class ExecuteQueryLogic : RCLogic
{
    private readonly IExecuteQuery _execute;
    private readonly IEmailService _emailService;

    private readonly ILogger _logger;
    /// <summary>
    /// Taken from the command's ExtendedData when the object is built; a null or empty value ends
    /// OnExecute early.
    /// </summary>
    private string queryText;
    private byte[] byteZip;
    /// <summary>
    /// Set only in the select branch, from the URI argument, before SendFileAsync reads it.
    /// </summary>
    private string address;

    public ExecuteQueryLogic(KioskCommand command, IUpdatesApiClient client, ILogger logger,
        IExecuteQuery execute, IEmailService emailService) : base(command, client)
    {
        _logger = logger;
        queryText = command.ExtendedData;
        _execute = execute;
        _emailService = emailService;
    }

    /// <summary>
    /// An empty query or an unknown first word cleans up and returns without throwing, so the
    /// command is not marked as failed by an exception here.
    /// </summary>
    protected override async Task OnExecute(CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(queryText))
        {
            OnException();
            return;
        }

        // The query is split on single spaces, so a leading space makes the first token empty: "
        // select x" yields "" and goes to the error branch.
        var type = queryText.Split(' ').FirstOrDefault();
        int rowCount = 0;
        string result;

        if (string.IsNullOrEmpty(type))
        {
            _logger.LogError("Не удалось распознать запрос.");
            OnException();
        }
        else
        {
            // Matching is case-insensitive, so "SELECT" and "Select" both reach the select case.
            switch (type.ToLower())
            {
                case "delete":
                    _logger.LogInformation("Подготовка запроса delete к выполнению.");
                    rowCount = await _execute.ExecuteOtherQueryAsync(queryText, cancellationToken);
                    result = $"Удалео {rowCount} строк.";
                    _logger.LogInformation($"Запрос на удаление данных выполнен. {result}");
                    // ErrorMessage carries the result text back with the command even on success,
                    // e.g. "Вставлено 3 строк." after three rows are inserted.
                    Command.ErrorMessage = result;
                    break;
                case "insert":
                    _logger.LogInformation("Подготовка запроса insert к выполнению.");
                    rowCount = await _execute.ExecuteOtherQueryAsync(queryText, cancellationToken);
                    result = $"Вставлено {rowCount} строк.";
                    _logger.LogInformation($"Запрос на вставку данных выполнен. {result}");
                    Command.ErrorMessage = result;
                    break;
                case "update":
                    _logger.LogInformation("Подготовка запроса update к выполнению.");
                    rowCount = await _execute.ExecuteOtherQueryAsync(queryText, cancellationToken);
                    result = $"Обновлено {rowCount} строк";
                    _logger.LogInformation($"Запрос на обновление данных выполнен. {result}");
                    Command.ErrorMessage = $"Обновлено {rowCount} строк";
                    break;
                case "select":
                    _logger.LogInformation("Подготовка запроса select к выполнению");
                    // A select needs a destination, and null here stops the query before it is run
                    // against the database.
                    address = ParsedArgs["URI"];
                    if (address == null)
                        throw new Exception("При выполнении данного запроса необходимо указать e-mail.");

                    result = await _execute.ExecuteSelectQueryAsync(queryText, cancellationToken);
                    _logger.LogInformation("Запрос select выполнен.");
                    // File, archive and send must run in this order, because each step takes the
                    // path returned by the one before.
                    var textPath = CreateCsvFile(result);
                    var pathZip = CreateZipFile(textPath);
                    await SendFileAsync(pathZip, cancellationToken);
                    // The result folder is removed only after the send has finished; if the send
                    // throws, OnException has already removed it.
                    SafeDeleteDirectory(DispatcherPathProvider.QueryResultFolder);
                    break;
                default:
                    _logger.LogError("Не удалось распознать запрос.");
                    OnException();
                    break;
            }
        }
    }

    /// <summary>
    /// Builds the archive name from the last segment of the file path, so "…\queryResults.txt"
    /// becomes "queryResults.txt.zip" in the same folder.
    /// </summary>
    private string CreateZipFile(string path)
    {
        var folder = Path.GetDirectoryName(path);
        string result = new DirectoryInfo(path).Name + ".zip";

        _logger.LogInformation($"Архивация файла {result} начата ...");
        ZipUtil.ZipFiles(folder, result);

        _logger.LogInformation($"Архивация файла {result} выполнена ...");
        // The returned path is joined with a backslash, so it matches the folder the archive was
        // written to only on Windows-style paths.
        string finisPath = $@"{folder}\{result}";

        return finisPath;
    }

    private async Task SendFileAsync(string pathZipName, CancellationToken cancellationToken)
    {
        string zipname = Path.GetFileName(pathZipName);
        var comment = ParsedArgs["comment"];
        _logger.LogInformation("Парсинг и валидация аргументов команды...");
        // The address is tried as FTP first and then as mail. This throw comes before the try
        // block, so it propagates without the cleanup in the catch below.
        var type = ValidateFtpAddress(address)
            ? UrlType.Ftp
            : ValidateMailAddress(address)
                ? UrlType.Mail
                : throw new Exception("Введен неверный фтп адрес для отправки логов на сервер");

        _logger.LogInformation("Тип адреса определен как {0}", Enum.GetName(typeof(UrlType), type));
        try
        {
            switch (type)
            {
                case UrlType.Mail:
                    _logger.LogInformation("Відправка фалу {0} на пошту...", zipname);
                    var pathName = Path.GetFileName(pathZipName);
                    // The e-mail subject is the archive file name, and the body is "Attached"
                    // unless the command supplied a comment argument.
                    var commentBody = string.IsNullOrEmpty(comment) ? "Attached" : "Коментар до логів: " + comment;
                    await _emailService.SendEmailAsync(address, pathName, commentBody, pathZipName, null, cancellationToken);
                    _logger.LogInformation("Відправка файлу {0} на пошту викоана.", zipname);
                    break;
                case UrlType.Ftp:
                    _logger.LogInformation($"Відправка файлу {zipname} по FTP...");
                    // The FluentFTP client connects without TLS and in explicit passive mode, with
                    // the address as the host.
                    var ftpClient = new AsyncFtpClient(address)
                    {
                        Config =
                        {
                            // Отключаем SSL
                            EncryptionMode = FtpEncryptionMode.None,
                            // Переходим в пассивный режим явно
                            DataConnectionType = FtpDataConnectionType.PASV
                        }
                    };
                    // await using disposes the client, and with it the connection, whether or not
                    // the upload succeeds.
                    await using (ftpClient)
                    {
                        await ftpClient.Connect(cancellationToken);
                        // The archive is put in the FTP root under its own name, replaces any file
                        // already there, and is not verified after upload.
                        var str = @"/" + zipname;
                        await ftpClient.UploadFile(pathZipName, str, FtpRemoteExists.Overwrite, false, FtpVerify.None,
                            default, cancellationToken);
                        _logger.LogInformation($"Відправка файлу {zipname} по FTP виконана");
                    }

                    break;
                default:
                    throw new InvalidOperationException("Тип адреси, що не підтримується, для надсилання лог-файлів");
            }
        }
        catch (Exception ex)
        {
            // The error is logged, the result folder is cleared, and the same exception is
            // rethrown so the caller still sees the failure.
            _logger.LogError(ex, ex.Message);
            OnException();
            throw;
        }
    }

    /// <summary>
    /// Recreates the result folder so each select starts from an empty folder and leaves only one
    /// result file in it.
    /// </summary>
    private string CreateCsvFile(string text)
    {
        SafeDeleteDirectory(DispatcherPathProvider.QueryResultFolder);
        DispatcherPathProvider.CheckDirectory(DispatcherPathProvider.QueryResultFolder);

        // The folder path is joined to the file name without a separator, so QueryResultFolder
        // must already end with one.
        var pathFile = $"{DispatcherPathProvider.QueryResultFolder}" + "queryResults.txt";

        if (File.Exists(pathFile))
            File.Delete(pathFile);

        // Creates the file empty and closes the handle at once, so that the StreamWriter below can
        // open it.
        using (File.Create(pathFile))
        {
        }

        _logger.LogInformation("Створення файлу із результатами виконання запиту.");
        // StreamWriter writes the whole result text in UTF-8 and flushes it when disposed.
        using (var writer = new StreamWriter(pathFile))
        {
            writer.Write(text);
        }

        return pathFile;
    }


    /// <summary>
    /// Called from OnExecute, from SendFileAsync and by the base, so the result folder is removed
    /// on every failure path.
    /// </summary>
    protected override void OnException()
    {
        SafeDeleteDirectory(DispatcherPathProvider.QueryResultFolder);
    }
}
