using System;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.Process
{
    /// <summary>
    /// Класс содержит описание изменений файла BIM-IFC.
    /// </summary>
    public class FileChangeInfo : IFileChangeInfo
    {
        /// <summary>
        /// Объект-файл в котором изменился файл BIM-IFC.
        /// </summary>
        public INObject IfcObject { get; set; }

        /// <summary>
        /// Версия изменений.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Предыдущий файл BIM-IFC.
        /// </summary>
        public INFile IfcPreviousFile { get; set; }

        /// <summary>
        /// Измененный файл BIM-IFC.
        /// </summary>
        public INFile IfcFile { get; set; }

        /// <summary>
        /// Временная метка версии файла BIM-IFC.
        /// </summary>
        public DateTime VersionTimestamp { get; set; }

        /// <summary>
        /// Предыдущая временная метка файла BIM-IFC.
        /// </summary>
        public DateTime PreviousVersionTimestamp { get; set; }

        /// <summary>
        /// Объект-проект к которому относится файл BIM-IFC.
        /// </summary>
        public INObject Project { get; set; }

        /// <summary>
        /// Объект "Координационная модель" к которому относится файл BIM-IFC.
        /// </summary>
        public INObject CoordinationModel { get; set; }

        /// <summary>
        /// Объект "Модель" к которому относится файл BIM-IFC.
        /// </summary>
        public INObject ModelPart { get; set; }

        /// <summary>
        /// Имя файла. (Title).
        /// </summary>
        public string FileName { get; set; }
    }
}
