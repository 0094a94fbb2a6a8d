namespace Welletec.Pilot.LocalStorage.UnacceptedChanges
{
    /// <summary>
    /// Тип флага неподтверженного изменения объекта
    /// </summary>
    public enum ChangeType
    {
        /// <summary>
        /// Создание
        /// </summary>
        Creation = 0,

        /// <summary>
        /// Добавление атрибута
        /// </summary>
        AttributeAdding = 1,

        /// <summary>
        /// Удаление атрибута
        /// </summary>
        AttributeRemoving = 2,

        /// <summary>
        /// Изменение атрибута
        /// </summary>
        AttributeChanging = 3,

        /// <summary>
        /// Перемещение
        /// </summary>
        Moving = 4,

        /// <summary>
        /// Добавление связи
        /// </summary>
        RelationAdding = 5,

        /// <summary>
        /// Добавление подписанного источника
        /// </summary>
        EcmSourceFileAdding = 6,

        /// <summary>
        /// Удаление подписанного источника
        /// </summary>
        EcmSourceFileRemoving = 7,

        /// <summary>
        /// Добавление источника
        /// </summary>
        SourceFileAdding = 8,

        /// <summary>
        /// Удаление источника
        /// </summary>
        SourceFileRemoving = 9,

        /// <summary>
        /// Добавление аннотаций
        /// </summary>
        AnnotationAdding = 10,

        /// <summary>
        /// Удаление аннотации
        /// </summary>
        AnnotationRemoving = 11,

        /// <summary>
        /// Добавление подписи
        /// </summary>
        Signing = 12,

        /// <summary>
        /// Изменение статуса задачи
        /// </summary>
        TaskStateChanging = 13,

        /// <summary>
        /// Изменение доступа к объекту
        /// </summary>
        AccessChanging = 14,

        /// <summary>
        /// Добавление вложения
        /// </summary>
        AttachmentAdding = 15,

        /// <summary>
        /// Удаление вложения
        /// </summary>
        AttachmentRemoving = 16,

        /// <summary>
        /// Изменение состояния незавершенного изменения
        /// </summary>
        ChangeFreezingState = 17,

        /// <summary>
        /// Удаление объекта
        /// </summary>
        Deletion = 18,

        /// <summary>
        /// Окончательное удаление объекта
        /// </summary>
        PermanentDeletion = 19,

        /// <summary>
        /// Изменение состояния секретности
        /// </summary>
        SecretStatusChanging = 20,

        /// <summary>
        /// Создание/Удаление подписки
        /// </summary>
        Subscription = 21,

        /// <summary>
        /// Добавление графического слоя
        /// </summary>
        GraphicalLayerAdding = 22,

        /// <summary>
        /// Удаление графического слоя
        /// </summary>
        GraphicalLayerRemoving = 23,    

        /// <summary>
        /// Создание версии документа
        /// </summary>
        DocumentVersionCreation = 24,

        /// <summary>
        /// Изменение без версии
        /// </summary>
        ChangeWithoutVersion = 25,

        /// <summary>
        /// Изменение состояния блокировки
        /// </summary>
        LockingStateChanging = 26,

        /// <summary>
        /// Добавление файла.
        /// </summary>
        FileAdding = 27,

        /// <summary>
        /// Удаление файла.
        /// </summary>
        FileRemoving = 28,
    }
}
