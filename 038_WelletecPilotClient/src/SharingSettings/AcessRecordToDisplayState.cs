using Welletec.Pilot.Client.Controls;
using Welletec.Pilot.Common;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.Client.SharingSettings
{
    /// <summary>
    /// Состояние записи доступа для отображения:
    /// Unmodified - были получены с сервера и не были модифицированы
    /// Modified - запись была модифицирована после получения с сервера
    /// New - запись новая, была добавлена без привязки к серверной записи
    /// Preview - только для просмотра, не может быть изменена
    /// </summary>
    public enum AcessRecordToDisplayState
    {
        /// <summary>
        /// Members keep declaration order, so Unmodified is 0 and Preview is 3.
        /// </summary>
        Unmodified,
        Modified,
        New,
        Preview
    }

}
