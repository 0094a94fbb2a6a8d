/*
 * Wraps another IImportApi and logs each call through log4net before passing it on. Each public
 * method writes an info line, delegates to the wrapped API and, if anything throws, writes the
 * exception as an error and rethrows it. Arguments, results and exceptions pass through unchanged,
 * so this wrapper can sit in front of any IImportApi implementation without changing how it
 * behaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using Welletec.Pilot.Core;

namespace Welletec.Pilot.Server
{
    internal class ImportApiLogger : IImportApi
    {
        /// <summary>
        /// Added to the start of every info and error line so these entries can be picked out of a
        /// shared log.
        /// </summary>
        private const string PREFFIX = "IImportApiLogger - ";

        private readonly IImportApi _importApi;
        private readonly ILog _logger;

        public ImportApiLogger(IImportApi importApi, ILog logger)
        {
            _importApi = importApi;
            _logger = logger;
        }

        /// <summary>
        /// Writes one error entry: the prefix, exception type name and message on the first line,
        /// then the stack trace on the next line. An example first line is the prefix followed by
        /// "PilotServerException: There is no started import".
        /// </summary>
        private void WriteErrorMessage(Exception exception)
        {
            _logger.ErrorFormat("{0}{1}: {2}" + Environment.NewLine + "{3}", PREFFIX, exception.GetType().Name, exception.Message, exception.StackTrace);
        }

        /// <summary>
        /// The prefix is joined to the format string itself, so it must not contain braces; args
        /// fill only the placeholders of formatMessage.
        /// </summary>
        private void WriteInfoMessage(string formatMessage, params object[] args)
        {
            _logger.InfoFormat(PREFFIX + formatMessage, args);
        }

        public void RootAuthorize(string login, string password, bool useWindowsAuth)
        {
            try
            {
                // Unlike the other methods, the info line is written only after the inner call
                // succeeds, so a failed login appears in the log only as an error. The login name
                // is logged; the password is not.
                _importApi.RootAuthorize(login, password, useWindowsAuth);
                WriteInfoMessage("Админ авторизовался {0}", login);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                // A bare throw keeps the original stack trace, so the caller gets the same
                // exception it would get without this wrapper.
                throw;
            }
        }

        public List<string> GetDatabasesNames()
        {
            try
            {
                // In this method and the ones after it, logging comes before the call, so a
                // request that then fails still leaves its info line ahead of the error entry.
                WriteInfoMessage("Запрошен список имен баз");
                return _importApi.GetDatabasesNames();
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public DDatabaseImportInfo StartImport(string databaseName, string databaseDirectory, string fileArchiveFolder)
        {
            try
            {
                WriteInfoMessage("Начато импортирование базы {0}", databaseName);
                return _importApi.StartImport(databaseName, databaseDirectory, fileArchiveFolder);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public void FinishImport(bool cancelled)
        {
            try
            {
                // The message separates a cancelled import from a completed one, and it is written
                // before the inner call runs.
                if (cancelled)
                {
                    WriteInfoMessage("Импорт отменен.");
                }
                else
                {
                    WriteInfoMessage("Импорт завершен.");
                }
                _importApi.FinishImport(cancelled);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
            
        }

        public void UpsertPerson(DPerson person)
        {
            try
            {
                // Reading person.Login happens inside the try, so a null person fails here with
                // NullReferenceException, which is logged and rethrown before the wrapped API is
                // called.
                WriteInfoMessage("Обновление пользователя {0}", person.Login);
                _importApi.UpsertPerson(person);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public void UpsertType(MType type)
        {
            try
            {
                WriteInfoMessage("Обновление типа {0}", type.Id);
                _importApi.UpsertType(type);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public void UpsertObject(DObject obj)
        {
            try
            {
                WriteInfoMessage("Обновление объекта {0}", obj.Id);
                _importApi.UpsertObject(obj);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public void UploadFileChunk(Guid id, byte[] buffer, long pos)
        {
            try
            {
                // Count() counts the buffer's bytes, so a 4096-byte chunk logs 4096; a null buffer
                // makes Count() throw ArgumentNullException, which is logged and rethrown.
                WriteInfoMessage("Загрузка куска файла {0} байт", buffer.Count());
                _importApi.UploadFileChunk(id, buffer, pos);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public void PutFileInArchive(DFileBody fileBody)
        {
            try
            {
                WriteInfoMessage("Перемещение файла в файловый архив {0}", fileBody.Id);
                _importApi.PutFileInArchive(fileBody);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public void CreateOrganisationUnit(DOrganisationUnit organisationUnit)
        {
            try
            {
                WriteInfoMessage("Создание департамента {0}", organisationUnit.Id);
                _importApi.CreateOrganisationUnit(organisationUnit);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public IEnumerable<FileSystemNode> GetFileSystemNodes(FileSystemNode parent, string fileExtensionFilter, bool showNetworkFolders)
        {
            try
            {
                WriteInfoMessage("Запрасили папки с сервера");
                return _importApi.GetFileSystemNodes(parent, fileExtensionFilter, showNetworkFolders);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public void RenameFolder(string oldPath, string newPath)
        {
            try
            {
                WriteInfoMessage("Переименование папки {0} в {1}", oldPath, newPath);
                _importApi.RenameFolder(oldPath, newPath);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public void DeleteFolder(string path)
        {
            try
            {
                WriteInfoMessage("Удаление папки {0}", path);
                _importApi.DeleteFolder(path);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public void CreateFolder(string path)
        {
            try
            {
                WriteInfoMessage("Создание папки {0}", path);
                _importApi.CreateFolder(path);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }

        public void UpdateState(IEnumerable<MUserState> states)
        {
            try
            {
                // The collection itself is passed as the argument, so the line shows its ToString
                // result rather than the individual states.
                WriteInfoMessage("Обновление/создание состояний {0}", states);
                _importApi.UpdateState(states);
            }
            catch (Exception e)
            {
                WriteErrorMessage(e);
                throw;
            }
        }
    }
}
