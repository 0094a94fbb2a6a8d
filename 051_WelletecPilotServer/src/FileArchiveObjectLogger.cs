/*
 * Wraps another IFileArchiveAsyncApi and logs around each call. Chunk and position calls log any
 * failure and rethrow it as a PilotServerException carrying only the original message. List calls
 * also log progress at info level and rethrow the original exception unchanged.
 * PutFileInArchiveAsync completes at once without calling the wrapped API.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;

namespace Welletec.Pilot.Server
{
    internal class FileArchiveObjectLogger : IFileArchiveAsyncApi
    {
        private readonly IFileArchiveAsyncApi _fileArchiveApi;
        private readonly ILog _logger;

        public FileArchiveObjectLogger(IFileArchiveAsyncApi fileArchiveApi, ILog logger)
        {
            _fileArchiveApi = fileArchiveApi;
            _logger = logger;
        }

        public async Task<byte[]> GetFileChunkAsync(Guid id, long pos, int count)
        {
            try
            {
                return await _fileArchiveApi.GetFileChunkAsync(id, pos, count);
            }
            catch (Exception ex)
            {
                // The full exception is logged here because the PilotServerException thrown next
                // keeps only its message, not its stack trace or inner exception.
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        /// <summary>
        /// Marked Obsolete so callers get a warning at build time; the overload taking isLast has
        /// the same error handling.
        /// </summary>
        [Obsolete]
        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            try
            {
                await _fileArchiveApi.PutFileChunkAsync(id, buffer, pos);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast)
        {
            try
            {
                await _fileArchiveApi.PutFileChunkAsync(id, buffer, pos, isLast);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        public async Task<long> GetFilePositionAsync(Guid id)
        {
            try
            {
                return await _fileArchiveApi.GetFilePositionAsync(id);
            }
            catch (Exception ex)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), ex);
                throw new PilotServerException(ex.Message);
            }
        }

        public Task PutFileInArchiveAsync(DFileBody fileBody)
        {
            return Task.CompletedTask;
        }

        public async Task<(Guid ListId, int FilesCount)> PrepareFileListAsync()
        {
            try
            {
                _logger.Info("Prepare file list.");
                var fileList = await _fileArchiveApi.PrepareFileListAsync();
                // Logs the new list id so the later enumerate and close entries for the same list
                // can be matched to it.
                _logger.Info($"File list prepared {fileList.ListId}.");
                return fileList;
            }
            catch (Exception e) 
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                // throw; rethrows the same exception with its stack trace, unlike the chunk
                // methods, which replace it.
                throw;
            }
        }

        public async Task<IEnumerable<(Guid fileId, Guid objectId)>> EnumerateFileListAsync(Guid listId, int offset, int count)
        {
            try
            {
                _logger.Info($"Getting files from file list - {listId}, count - {count}, offset - {offset}");
                return await _fileArchiveApi.EnumerateFileListAsync(listId, offset, count);
            }
            catch (Exception e) 
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
            finally
            {
                // Runs even when enumeration fails, so every start entry gets a matching end
                // entry, with an error entry between them on failure.
                _logger.Info($"Getting files from file list - {listId} - end.");
            }
        }

        public async Task CloseFileListAsync(Guid listId)
        {
            try
            {
                _logger.Info($"Close files list - {listId}.");
                await _fileArchiveApi.CloseFileListAsync(listId);
                // Logged only after the wrapped close returns; on failure an error is logged
                // instead and the exception is rethrown.
                _logger.Info($"Close files list - {listId} - success.");
            }
            catch (Exception e) 
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }
    }
}
