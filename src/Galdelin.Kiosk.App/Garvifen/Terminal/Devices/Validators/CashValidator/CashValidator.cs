/*
 * Picks the banknote acceptor to use by trying candidates one at a time and returning the first
 * whose Open succeeds. If settings allow it, the null acceptor is tried first. Otherwise, or if
 * that fails, each hardware type whose flag is set in the requested mask is tried in a fixed
 * order. Every attempt runs the same steps: log, construct, call beforeOpen, Open, log, return.
 * Any failure calls afterError and moves to the next candidate. When none opens, it throws
 * ValidatorException with NotFound.
 */
using Interfaces.CashValidator;
using Interfaces.CashValidator.Enums;
using Galdelin.Kiosk.Interfaces.Exceptions;
using Galdelin.Kiosk.Modules.SettingsConfig;
using SettingsConfig;
using Galdelin.Kiosk.Utilities.Common.DI;
using Garvifen.Terminal.Devices.Validators.CashValidator.ITLPayout;
using Utilities;
using Serilog;
using ILogger = Serilog.ILogger;
using System;

namespace Garvifen.Terminal.Devices.Validators.CashValidator
{
    using Validators = global::Interfaces.CashValidator.Enums.Validators;

    /// <summary>
    /// Класс загрузчик. Осуществляет поиск и создание экземпляра приемника купюр.
    /// </summary>
    public class CashValidator
    {
        /// <summary>
        /// One Serilog logger shared by every call, tagged with this class as its source context.
        /// </summary>
        private static readonly ILogger Logger = Log.ForContext<CashValidator>();

        /// <summary>
        /// Returns an already opened acceptor or throws, and never returns null. beforeOpen and
        /// afterError are optional, and afterError may run several times in one call, once per
        /// failed candidate.
        /// </summary>
        public static ICashValidator Create(Validators validator, string comPort, Action<ICashValidator> beforeOpen = null, Action<ICashValidator> afterError = null)
        {
            Logger.Debug("Определение купюроприемников...");

            // Assigned once before any candidate is constructed or opened, so every attempt below
            // runs after the port has been set.
            SerialPortManager.FixedComPort = comPort;

            try//Дополнительные приемники
            {

                // If resolving the settings or reading ValidatorSettings throws, no hardware is
                // tried: the outer catch logs it and the method ends in NotFound.
                SettingsManager settingsManager = DependencyManager.Resolve<SettingsManager>();
                var settings = settingsManager.Settings;
                // When this is true, the null acceptor normally wins and no hardware is probed.
                // Hardware is probed only if its Open throws. A null Settings skips this branch.
                if (settings != null && settings.ValidatorSettings.AllowWorkWithOutValidator)
                {
                    Logger.Debug("Работа без купюрника");
                    try
                    {
                        //NULL
                        NullValidator nullValidator = new NullValidator();
                        // Runs before Open so that handlers the caller attaches here also receive
                        // the events Open raises.
                        beforeOpen?.Invoke(nullValidator);
                       
                        nullValidator.Open();

                        Logger.Debug("Купюроприемник NullValidator найден");
                        return nullValidator;
                    }
                    catch (ValidatorException ex)
                    {
                        Logger.Debug($"Купюроприемник NullValidator не найден ({ex.ValidatorStatusCode})");
                        // The callback always receives null, not the failed instance, and control
                        // falls through to the hardware checks.
                        afterError?.Invoke(null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug($"Ошибка при определении купюроприемника NullValidator ({ex.Message})");
                        afterError?.Invoke(null);
                    }
                }


                //Smart Payout
                if ((validator & Validators.SmartPayout) == Validators.SmartPayout)
                {
                    try
                    {
                        Logger.Debug("Поиск купюроприемников Smart Payout...");
                        PayoutValidator payoutValidator =
                            new PayoutValidator();

                        beforeOpen?.Invoke(payoutValidator);

                        payoutValidator.Open();
                        // Only this device type is enabled straight after opening; the others are
                        // returned as Open left them.
                        try
                        {
                            payoutValidator.Enable(false);
                        }
                        catch
                        {
                            payoutValidator.Close();
                            throw;
                        }

                        Logger.Debug("Купюроприемник Smart Payout найден");

                        return payoutValidator;
                    }
                    catch (ValidatorException ex)
                    {
                        Logger.Debug(string.Format("Купюроприемник Smart Payout не найден ({0})",
                                                        ex.ValidatorStatusCode));

                        // A failed attempt is logged and reported, and the search goes on to the
                        // next flag instead of returning.
                        afterError?.Invoke(null);
                    }
                    catch (Exception ex)
                    {
                        // Serilog fills the numbered placeholders from the arguments in order, so
                        // the message and stack trace end up in the log text.
                        Logger.Debug("Ошибка при определении купюроприемника Smart Payout ({0}) \r\n StackTrace :{1}", ex.Message, ex.StackTrace);
                        afterError?.Invoke(null);
                    }
                }

                if ((validator & Validators.NV9) == Validators.NV9)
                {
                    try
                    {
                        Logger.Debug("Поиск купюроприемников ITL...");
                        ITL.NVValidator nv9Validator =
                            new ITL.NVValidator();

                        beforeOpen?.Invoke(nv9Validator);

                        nv9Validator.Open();

                        Logger.Debug("Купюроприемник ITL найден");

                        return nv9Validator;
                    }
                    catch (ValidatorException ex)
                    {
                        Logger.Debug(string.Format("Купюроприемник ITL не найден ({0})",
                                                        ex.ValidatorStatusCode));

                        afterError?.Invoke(null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("Ошибка при определении купюроприемника ITL ({0}) \r\n StackTrace :{1}", ex.Message, ex.StackTrace);
                        afterError?.Invoke(null);
                    }
                }

                //CashCode
                if ((validator & Validators.CashCode) == Validators.CashCode)
                {
                    try
                    {
                        Logger.Debug("Поиск купюроприемника CashCode...");
                        CashCode.CashCodeValidator cashCodeValidator =
                            new CashCode.CashCodeValidator();

                        beforeOpen?.Invoke(cashCodeValidator);

                        cashCodeValidator.Open();

                        Logger.Debug("Купюроприемник CashCode найден");

                        return cashCodeValidator;
                    }
                    catch (ValidatorException ex)
                    {
                        Logger.Debug(string.Format("Купюроприемник CashCode не найден ({0})",
                                                        ex.ValidatorStatusCode));

                        afterError?.Invoke(null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("Ошибка при определении купюроприемника CashCode ({0}) \r\n StackTrace :{1}", ex.Message, ex.StackTrace);
                        afterError?.Invoke(null);
                    }
                }

                //CashFlow
                if ((validator & Validators.CashFlow) == Validators.CashFlow)
                {
                    try
                    {
                        Logger.Debug("Поиск купюроприемников CashFlow...");
                        CashFlow.CashFlowValidator cashFlowValidator =
                            new CashFlow.CashFlowValidator();

                        beforeOpen?.Invoke(cashFlowValidator);

                        cashFlowValidator.Open();

                        Logger.Debug("Купюроприемник CashFlow найден");

                        return cashFlowValidator;
                    }
                    catch (ValidatorException ex)
                    {
                        Logger.Debug(string.Format("Купюроприемник CashFlow не найден ({0})",
                                                        ex.ValidatorStatusCode));

                        afterError?.Invoke(null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("Ошибка при определении купюроприемника CashFlow ({0}) \r\n StackTrace :{1}", ex.Message, ex.StackTrace);
                        afterError?.Invoke(null);
                    }
                }

                //JCM
                if ((validator & Validators.Jcm) == Validators.Jcm)
                {
                    try
                    {
                        Logger.Debug("Поиск купюроприемников JCM...");
                        JCM.JcmValidator jcmValidator =
                            new JCM.JcmValidator();

                        beforeOpen?.Invoke(jcmValidator);

                        jcmValidator.Open();

                        Logger.Debug("Купюроприемник JCM найден");

                        return jcmValidator;
                    }
                    catch (ValidatorException ex)
                    {
                        Logger.Debug(string.Format("Купюроприемник JCM не найден ({0})",
                                                        ex.ValidatorStatusCode));

                        afterError?.Invoke(null);
                    }
                    catch (Exception ex)
                    {
                        Logger.Debug("Ошибка при определении купюроприемника JCM ({0}) \r\n StackTrace :{1}", ex.Message, ex.StackTrace);
                        afterError?.Invoke(null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything the inner catches did not, such as a failure while reading the
                // settings, and then falls through to the NotFound throw.
                Logger.Error(ex, "Ошибка при определении купюроприемников");
                afterError?.Invoke(null);
            }


            Logger.Debug("Купюрники не найдены. ");

            // Reached when every enabled attempt failed or no flag in the mask was set. Callers
            // get a ValidatorException here, not a null result.
            throw new ValidatorException(ValidatorStatusCode.NotFound);
        }
    }
}
