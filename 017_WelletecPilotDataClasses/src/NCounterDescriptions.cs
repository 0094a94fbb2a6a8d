using System.Collections.ObjectModel;
using System.Linq;

namespace Welletec.Pilot.DataClasses
{
    /// <summary>
    /// Представляет неизменяемый список описаний счетчиков с признаком 
    /// отложенной регистрации. 
    /// </summary>
    /// 
    /// <remarks>
    /// Класс <see cref="NCounterDescriptionList"/> оборачивает набор счетчиков,
    /// предоставляя:
    /// - флаг отложенной регистрации
    /// - текстовый черновик 
    /// - список описаний счетчиков 
    /// </remarks>
    public class NCounterDescriptionList
    {
        /// <summary>
        /// Создает новый экземпляр <see cref="NCounterDescriptionList"/> на основе существующего списка.
        /// </summary>
        public NCounterDescriptionList(CounterDescriptionList list)
        {
            // Value fields are copied once. Later changes to the source list are not seen here.
            this.DeferredRegistration = list.DeferredRegistration;
            this.DraftText = list.DraftText;
            // ToList takes a snapshot of the converted items, so adding or removing items in the
            // source does not affect this collection. A null source sequence makes Select throw.
            this.Descriptions = new ReadOnlyCollection<NCounterDescription>(
                list.Descriptions.Select(d => new NCounterDescription(d)).ToList()
            );
        }
        /// <summary>
        /// Возвращает признак отложенной регистрации 
        /// </summary>
        public bool DeferredRegistration { get; }

        /// <summary>
        /// Возвращает текстовый черновик, связанный с набором счетчиков.
        /// </summary>
        public string DraftText { get; }

        /// <summary>
        /// Возвращает список описаний счетчиков 
        /// </summary>
        public ReadOnlyCollection<NCounterDescription> Descriptions { get; }
    }

    /// <summary>
    /// Определяет неизменяемый набор параметров, определяющий поведение счетчиков, 
    /// доступность и настройки сброса
    /// </summary>
    public class NCounterDescription
    {
        /// <summary>
        /// Создает новый экземпляр <see cref="NCounterDescription"/> на основе существующего описания счетчика.
        /// </summary>
        /// <param name="description">
        /// Исходный экземпляр <see cref="CounterDescription"/>, из которого будут скопированы параметры.
        /// </param>
        public NCounterDescription(CounterDescription description)
        {
            // Only the scalar values are copied here. The collections below are handled
            // differently.
            this.CounterName = description.CounterName;
            this.ResetPeriod = description.ResetPeriod;
            // ReadOnlyCollection wraps the given list without copying it, so changes made through
            // the source list stay visible here. A null list makes the constructor throw.
            this.VisibleToOrgUnitsIds = new ReadOnlyCollection<int>(description.VisibleToOrgUnitsIds);
            // Taken as stored and not rebuilt from Descriptions, so the two may disagree if the
            // source did.
            this.DescriptionsAsString = description.DescriptionsAsString;
            // Each item is wrapped in a new NNumeratorDescription and the result is materialised,
            // unlike the unit ids above.
            this.Descriptions = new ReadOnlyCollection<NNumeratorDescription>(
                description.Descriptions.Select(d => new NNumeratorDescription(d)).ToList()
            );
        }

        /// <summary>
        /// Получает имя счетчика
        /// </summary>
        public string CounterName { get; }

        /// <summary>
        /// Возвращает последовательность параметров нумератора, связанных с данным счетчиком.
        /// </summary>
        public ReadOnlyCollection<NNumeratorDescription> Descriptions { get; }

        /// <summary>
        /// Получает период сброса для данного счетчика.
        /// </summary>
        public int ResetPeriod { get; }

        /// <summary>
        /// Возвращает набор идентификаторов подразделений,
        /// для которых видим данный счетчик.
        /// </summary>
        public ReadOnlyCollection<int> VisibleToOrgUnitsIds { get; }

        /// <summary>
        /// Возвращает строковое представление параметров нумератора.  
        /// </summary>
        public string DescriptionsAsString
        { get; }
    }
}
