/*
 * Wraps another IFileArchiveAsyncApi and logs around every forwarded call with log4net. Failures
 * in chunk and position calls are logged and rethrown as PilotServerException carrying only the
 * original message. Failures in list calls are logged and rethrown unchanged. The list calls also
 * write info lines at their start and end.
 */
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.Server.Api.Contracts;
using log4net;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Welletec.Pilot.Server
{
    /// <summary>
    /// The inner API is set once in the constructor, and every call except PutFileInArchiveAsync is
    /// forwarded to it.
    /// </summary>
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
            catch (Exception e)
            {
                // MethodBase.GetCurrentMethod inside an async method reports the state machine's
                // method, not the method's own name.
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                // Callers get a PilotServerException with the message only; the original exception
                // type and stack are kept only in the log.
                throw new PilotServerException(e.Message);
            }
        }

        [Obsolete]
        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos)
        {
            try
            {
                await _fileArchiveApi.PutFileChunkAsync(id, buffer, pos);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                throw new PilotServerException(e.Message);
            }
        }

        public async Task PutFileChunkAsync(Guid id, byte[] buffer, long pos, bool isLast)
        {
            try
            {
                await _fileArchiveApi.PutFileChunkAsync(id, buffer, pos, isLast);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                throw new PilotServerException(e.Message);
            }
        }

        public async Task<long> GetFilePositionAsync(Guid id)
        {
            try
            {
                return await _fileArchiveApi.GetFilePositionAsync(id);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                throw new PilotServerException(e.Message);
            }
        }

        /// <summary>
        /// Completes without calling the wrapped API, so its own PutFileInArchiveAsync is never
        /// reached through this wrapper.
        /// </summary>
        public Task PutFileInArchiveAsync(DFileBody fileBody)
        {
            return Task.CompletedTask;
        }

        public async Task<(Guid, int)> PrepareFileListAsync()
        {
            try
            {
                _logger.Info($@"Prepare file list.");
                var result = await _fileArchiveApi.PrepareFileListAsync();
                _logger.Info($@"File list prepared {result.Item1}.");
                return result;
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                // A bare throw keeps the original exception and stack for the caller.
                throw;
            }
        }

        public async Task<IEnumerable<(Guid, Guid)>> EnumerateFileListAsync(Guid listId, int offset, int count)
        {
            try
            {
                _logger.Info($@"Getting files from file list - {listId}, count - {count}, offset - {offset}");
                return await _fileArchiveApi.EnumerateFileListAsync(listId, offset, count);
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
            finally
            {
                _logger.Info($@"Getting files from file list - {listId} - end.");
            }
        }

        public async Task CloseFileListAsync(Guid listId)
        {
            try
            {
                _logger.Info($@"Close files list - {listId}.");
                await _fileArchiveApi.CloseFileListAsync(listId);
                _logger.Info($@"Close files list - {listId} - success.");
            }
            catch (Exception e)
            {
                _logger.Error(MethodBase.GetCurrentMethod(), e);
                throw;
            }
        }
    }
}
