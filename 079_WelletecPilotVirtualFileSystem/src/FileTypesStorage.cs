/*
 * Keeps the file-size-limit rules parsed from the configuration of the repository's "File" type
 * and answers whether an extension is prohibited. The constructor subscribes to repository
 * metadata changes and parses once. Each later notification re-reads the type and re-parses only
 * when its configuration string differs from the cached one.
 */
using System;
using log4net;
using Welletec.Pilot.DataClasses;
using Welletec.Pilot.DataClasses.Configuration;
using Welletec.Pilot.Common;
using Welletec.Pilot.ProjectionsRepository;

namespace Welletec.Pilot.VirtualFileSystem
{
    class FileTypesStorage : IFileTypesStorage, IListener<INMetadata>, IDispatchingListener
    {
        /// <summary>
        /// Raw configuration text that was last parsed; Notify compares against it so that an
        /// unchanged configuration is not parsed again.
        /// </summary>
        private string _projectFileTypeConfig;
        private readonly IVDriveProjectionsRepository _repository;
        private readonly IContextThreadDispatcher _dispatcher;
        private readonly ILog _logger;
        private FileSizeLimitConfiguration _fileLimitConfig;
        
        public FileTypesStorage(IVDriveProjectionsRepository repository, ILog logger, IContextThreadDispatcher dispatcher)
        {
            repository.Subscribe(this);
            _repository = repository;
            _dispatcher = dispatcher;
            _logger = logger;
            var fileType = repository.GetType("File");
            Init(fileType);
        }

        public IContextThreadDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        private void Init(INType projectFileType)
        {
            _projectFileTypeConfig = projectFileType.Configuration;
            _fileLimitConfig = FileSizeLimitConfiguration.Parse(_projectFileTypeConfig, _logger);    
        }

        public bool IsFileTypeProhibited(string extension)
        {
            return _fileLimitConfig.IsFileTypeProhibited(extension);
        }

        /// <summary>
        /// Any metadata change triggers a fresh lookup of the "File" type, because the notification
        /// items themselves are never inspected.
        /// </summary>
        public void Notify(System.Collections.Generic.IEnumerable<INMetadata> e)
        {
            var fileType = _repository.GetType("File");
            if (fileType.Configuration == _projectFileTypeConfig)
                return;
            Init(fileType);
        }
    }
}
