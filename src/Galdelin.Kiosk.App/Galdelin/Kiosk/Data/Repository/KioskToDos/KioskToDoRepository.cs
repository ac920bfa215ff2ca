/*
 * Stores the kiosk's staff tasks in the local database. Every method opens a fresh context from
 * the factory and disposes it, so calls share no state, and each sync method has an async twin
 * that runs the same query. A task arrives from the server through the upsert and counts as open
 * while StatusId is 0. UpdateKioskToDo finishes a task and stamps UpdatedAt; it is then ready to
 * report while TimeSent is null. Marking it sent stamps TimeSent, which drops it from the pending
 * lists and lets DeleteToDos purge it once that stamp falls before the cutoff.
 */
using Galdelin.Kiosk.Data.Repository.Base;
using Galdelin.Kiosk.Data.Repository.Context.Factory;
using Microsoft.EntityFrameworkCore;
using Garvifen.BusinessObjects.KioskToDo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Interfaces.DB;

namespace Galdelin.Kiosk.Data.Repository.KioskToDos
{
    internal class KioskToDoRepository : BaseRepository, IDBToDos
    {
        /// <summary>
        /// The factory passed here is what every method reads through KioskDbContextFactory to
        /// create its own context.
        /// </summary>
        public KioskToDoRepository(IKioskDbContextFactory kioskDbContextFactory) : base(kioskDbContextFactory) { }

        /// <summary>
        /// Удаление отправленных задач пользователя перед заданной датой
        /// </summary>
        public void DeleteToDos(DateTime dateTime)
        {
            using (var context = KioskDbContextFactory.CreateDbContext())
            {
                // ExecuteDelete runs one SQL DELETE at once without loading or tracking rows, so
                // no SaveChanges is needed. The comparison is strict: with a cutoff of 12:00, a
                // task sent at exactly 12:00 stays and one sent at 11:59 is removed. Unsent tasks,
                // whose TimeSent is null, are never removed.
                context.KioskToDos.Where(x => x.TimeSent != null && x.TimeSent < dateTime).ExecuteDelete();
            }
        }

        /// <summary>
        /// Удаление отправленных задач пользователя перед заданной датой Async
        /// </summary>
        public async Task DeleteToDosAsync(DateTime dateTime, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Same delete as DeleteToDos; the token can cancel both opening the context and the
            // statement.
            await context.KioskToDos.Where(x => x.TimeSent != null && x.TimeSent < dateTime).ExecuteDeleteAsync(token);
        }

        /// <summary>
        /// Получаем список id неотправленных задач пользователя
        /// </summary>
        public List<long> GetActiveKioskToDoIds()
        {
            using (var context = KioskDbContextFactory.CreateDbContext())
            {
                // Active here means not yet reported: the filter checks only TimeSent, so finished
                // but unreported tasks are returned along with open ones. An empty table gives an
                // empty list.
                return context.KioskToDos.Where(x => x.TimeSent == null).Select(x => x.Id).ToList();
            }
        }


        /// <summary>
        /// Получаем список id неотправленных задач пользователя Async
        /// </summary>
        public async Task<List<long>> GetActiveKioskToDoIdsAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            return await context.KioskToDos.Where(x => x.TimeSent == null).Select(x => x.Id).ToListAsync(token);
        }

        /// <summary>
        /// Получаем список невыполненных задач пользователя
        /// </summary>
        public List<ToDoItem> GetKioskToDos()
        {
            using (var context = KioskDbContextFactory.CreateDbContext())
            {
                return context.KioskToDos
                    .Where(x => x.StatusId == (int)ToDoStatuses.New)
                    .Select(x => new ToDoItem()
                    {
                        ToDoId = x.Id,
                        Message = x.Message,
                        DateFrom = x.DateFrom,
                        DateTo = x.DateTo,
                        ToDoStatusId = x.StatusId,
                        UserId = x.UserId,
                        TimeSent = x.TimeSent
                    }).ToList();
            }
        }

        /// <summary>
        /// Получаем список невыполненных задач пользователя Async
        /// </summary>
        public async Task<List<ToDoItem>> GetKioskToDosAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Same filter and projection as GetKioskToDos; the two must be kept in step.
            return await context.KioskToDos
                .Where(x => x.StatusId == (int)ToDoStatuses.New)
                .Select(x => new ToDoItem()
                {
                    ToDoId = x.Id,
                    Message = x.Message,
                    DateFrom = x.DateFrom,
                    DateTo = x.DateTo,
                    ToDoStatusId = x.StatusId,
                    UserId = x.UserId,
                    TimeSent = x.TimeSent
                }).ToListAsync(token);
        }

        /// <summary>
        /// Поиск выполненных, но ещё не отправленных задач
        /// </summary>
        public List<ShortKioskToDoItem> GetToDosToSend()
        {
            using (var context = KioskDbContextFactory.CreateDbContext())
            {
                // A task is ready to report when its status is non-zero, UpdatedAt has been
                // stamped and TimeSent is still null. UpdatedAt.Value never meets a null, because
                // the filter already drops such rows. For example, a row with StatusId 2,
                // UpdatedAt set and TimeSent null is returned; the same row after
                // MarkKioskToDoAsSent is not.
                return context.KioskToDos
                     .Where(x => x.StatusId != (int)ToDoStatuses.New && x.UpdatedAt != null && x.TimeSent == null)
                     .Select(x => new ShortKioskToDoItem()
                     {
                         ToDoId = x.Id,
                         ToDoStatusId = x.StatusId,
                         UserId = x.UserId,
                         ExecutionTime = x.UpdatedAt.Value,
                     }).ToList();
            }
        }


        /// <summary>
        /// Поиск выполненных, но ещё не отправленных задач Async
        /// </summary>
        public async Task<List<ShortKioskToDoItem>> GetToDosToSendAsync(CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Same filter and projection as GetToDosToSend.
            return await context.KioskToDos
                .Where(x => x.StatusId != (int)ToDoStatuses.New && x.UpdatedAt != null && x.TimeSent == null)
                .Select(x => new ShortKioskToDoItem()
                {
                    ToDoId = x.Id,
                    ToDoStatusId = x.StatusId,
                    UserId = x.UserId,
                    ExecutionTime = x.UpdatedAt.Value,
                }).ToListAsync(token);
        }

        /// <summary>
        /// Отметка задачи как отправленной
        /// </summary>
        public void MarkKioskToDoAsSent(long toDoId)
        {
            using (var context = KioskDbContextFactory.CreateDbContext())
            {
                // ExecuteUpdate writes TimeSent directly from the local clock. If no row has this
                // id, nothing changes and no error is raised. Calling it again overwrites the
                // earlier stamp, which pushes back when DeleteToDos will purge the task.
                context.KioskToDos.Where(x => x.Id == toDoId).ExecuteUpdate(setters => setters
                    .SetProperty(x => x.TimeSent, DateTime.Now)
                );
            }

        }

        /// <summary>
        /// Отметка задачи как отправленной Async
        /// </summary>
        public async Task MarkKioskToDoAsSentAsync(long toDoId, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Same direct update as MarkKioskToDoAsSent, with the token passed to the statement.
            await context.KioskToDos.Where(x => x.Id == toDoId).ExecuteUpdateAsync(setters => setters
                .SetProperty(x => x.TimeSent, DateTime.Now),token);
        }

        /// <summary>
        /// Обновление задачи в бд по id
        /// </summary>
        public void UpdateKioskToDo(ToDoItem toDo)
        {
            using (var context = KioskDbContextFactory.CreateDbContext())
            {
                // Only StatusId, UserId and UpdatedAt are written; Message and the date range stay
                // as stored. A non-zero status plus this UpdatedAt stamp makes the task appear in
                // GetToDosToSend, while a status of 0 keeps it in the open list. An unknown id
                // updates nothing.
                context.KioskToDos.Where(x => x.Id == toDo.ToDoId).ExecuteUpdate(setters => setters
                      .SetProperty(x => x.StatusId, toDo.ToDoStatusId)
                      .SetProperty(x => x.UserId, toDo.UserId)
                      .SetProperty(x => x.UpdatedAt, DateTime.Now)
                      );
            }
        }

        /// <summary>
        /// Обновление задачи в бд по id Async
        /// </summary>
        public async Task UpdateKioskToDoAsync(ToDoItem toDo, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            // Same update as UpdateKioskToDo, with UserId cast to long before it is written.
            await context.KioskToDos.Where(x => x.Id == toDo.ToDoId).ExecuteUpdateAsync(setters => setters
                .SetProperty(x => x.StatusId, toDo.ToDoStatusId)
                .SetProperty(x => x.UserId, (long)toDo.UserId)
                .SetProperty(x => x.UpdatedAt, DateTime.Now), token);
        }

        /// <summary>
        /// Upsert: обнаружение, и в случае, если уже есть, обновление принятой задачи по id, или если нет - добавление новой
        /// </summary>
        public void UpsertKioskToDo(KioskToDoItem toDo)
        {
            using (var context = KioskDbContextFactory.CreateDbContext())
            {
                // The server's task id is used directly as the primary key, so this lookup decides
                // between insert and update. The read and the later save are separate statements
                // on one context.
                var entity = context.KioskToDos.FirstOrDefault(x => x.Id == toDo.KioskTaskId);
                if (entity == null)
                {
                    entity = new Model.KioskToDos.KioskToDo
                        {
                            Id = toDo.KioskTaskId,
                            Message = toDo.Message,
                            DateFrom = toDo.DateFrom,
                            DateTo = toDo.DateTo,
                            StatusId = toDo.StatusId,
                            UserId = toDo.UserId,
                        };
                    // Add only marks the entity for insertion. UpdatedAt and TimeSent stay unset,
                    // so a new task with StatusId 0 shows as open and is not ready to report.
                    context.KioskToDos.Add(entity);
                }
                else
                {
                    // The tracked entity is changed in place, and SaveChanges writes only columns
                    // whose values differ. TimeSent and UpdatedAt are left as they were, so a task
                    // already reported keeps its TimeSent.
                    entity.Message = toDo.Message;
                    entity.DateFrom = toDo.DateFrom;
                    entity.DateTo = toDo.DateTo;
                    entity.StatusId = toDo.StatusId;
                    entity.UserId = toDo.UserId;
                }

                // Nothing reaches the database before this call; the insert or update is written
                // here.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Upsert: обнаружение, и в случае, если уже есть, обновление принятой задачи по id, или если нет - добавление новой Async
        /// </summary>
        public async Task UpsertKioskToDoAsync(KioskToDoItem toDo, CancellationToken token = default)
        {
            await using var context = await KioskDbContextFactory.CreateDbContextAsync(token);
            var entity = await context.KioskToDos.FirstOrDefaultAsync(x => x.Id == toDo.KioskTaskId, token);
            if (entity == null)
            {
                entity = new Model.KioskToDos.KioskToDo
                {
                    Id = toDo.KioskTaskId,
                    Message = toDo.Message,
                    DateFrom = toDo.DateFrom,
                    DateTo = toDo.DateTo,
                    StatusId = toDo.StatusId,
                    UserId = toDo.UserId,
                };
                // AddAsync, like Add, only marks the entity for insertion; the row is written by
                // SaveChangesAsync below.
                await context.KioskToDos.AddAsync(entity, token);
            }
            else
            {
                entity.Message = toDo.Message;
                entity.DateFrom = toDo.DateFrom;
                entity.DateTo = toDo.DateTo;
                entity.StatusId = toDo.StatusId;
                entity.UserId = toDo.UserId;
            }

            await context.SaveChangesAsync(token);
        }
    }
}
