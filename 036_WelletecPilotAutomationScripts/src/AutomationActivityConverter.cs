using System;
using System.Collections.Generic;
using System.Linq;
using Welletec.Pilot.AutomationScripts;
using Welletec.Pilot.AutomationScripts.Activities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Welletec.Pilot.AutomationScripts
{
    /// <summary>
    /// Конвертер автоматизаций.
    /// </summary>
    public class AutomationActivityConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Base type this converter handles; also the fallback instantiation type.
        /// </summary>
        private readonly Type _convertSubtypesOfType;
        private readonly IEnumerable<Type> _subtypes;
        /// <summary>
        /// SDK activity instances are checked before the activity types, so an SDK name takes
        /// priority over a class with the same name.
        /// </summary>
        private readonly IExtensionActivity[] _sdkActivityInstances;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="AutomationActivityConverter"/>.
        /// </summary>
        /// <param name="convertSubtypesOfType"> Тип, для которого производится конвертация.</param>
        /// <param name="externalTypes"> Дополнительный набор типов.</param>
        /// <param name="sdkActivityInstances"> Инстансы активностей sdk.</param>
        public AutomationActivityConverter(Type convertSubtypesOfType, Type[] externalTypes, IExtensionActivity[] sdkActivityInstances)
        {
            _convertSubtypesOfType = convertSubtypesOfType;
            _subtypes = externalTypes;
            _sdkActivityInstances = sdkActivityInstances;
        }

        /// <summary>
        /// Производит запись в поток.
        /// </summary>
        /// <param name="writer">Объект <see cref="JsonWriter"/>, предоставляющий средства записи в поток.</param>
        /// <param name="value">Записываемый объект.</param>
        /// <param name="serializer">Используемый сериализатор.</param>
        /// <exception cref="NotSupportedException">Запись не поддерживается.</exception>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Проиводит чтение из потока.
        /// </summary>
        /// <param name="reader">Объект <see cref="JsonReader"/>, предоставляющий средства чтения из потока.</param>
        /// <param name="objectType">Тип читаемого объекта.</param>
        /// <param name="existingValue">Существующиее значение.</param>
        /// <param name="serializer">Используемый сериализатор.</param>
        /// <returns> Объект <see cref="Object"/> из потока.</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Anything other than an object, such as null, leaves the existing value unchanged.
            if (reader.TokenType != JsonToken.StartObject)
                return existingValue;
            var jObj = JObject.Load(reader);

            if (TryGetSdkActivityInstance(jObj, out var instance))
            {
                // The SDK instance is shared, so each populate reuses the same wrapped object
                // under a new adapter.
                serializer.Populate(jObj.CreateReader(), instance);
                return instance;
            }

            objectType = GetSubtypeToConvertTo(jObj);
            // Requires a public parameterless constructor. If the fallback is an interface or
            // abstract base, this throws.
            existingValue = Activator.CreateInstance(objectType);

            serializer.Populate(jObj.CreateReader(), existingValue);
            return existingValue;
        }

        /// <summary>
        /// Свойство, указывающее можно ли читать типы через данный конвертер.
        /// </summary>
        public override bool CanRead => true;

        /// <summary>
        /// Свойство, указывающее можно ли писать в поток данный конвертер.
        /// </summary>
        public override bool CanWrite => false;

        /// <summary>
        /// Проверка возможности конвертации.
        /// </summary>
        /// <param name="objectType">Тип проверяемого объекта.</param>
        /// <returns> Возможность конвертации для данного типа.</returns>
        public override bool CanConvert(Type objectType)
        {
            return _convertSubtypesOfType.IsAssignableFrom(objectType);
        }

        /// <summary>
        /// Matches the "activity" key against SDK activity names, ignoring case.
        /// </summary>
        private bool TryGetSdkActivityInstance(JObject jObj, out IAutomationActivity instance)
        {
            var activityJson = jObj.Properties().FirstOrDefault(jProp => jProp.Name.Equals("activity", StringComparison.OrdinalIgnoreCase));// в jsonConfig ключ activity
            if (activityJson is null)
            {
                instance = null;
                return false;
            }

            var instanceFromSdk = _sdkActivityInstances.FirstOrDefault(a => a.Name.Equals(activityJson.Value.ToString(), StringComparison.InvariantCultureIgnoreCase));
            if (instanceFromSdk is null)
            {
                instance = null;
                return false;
            }
            instance = new ExtensionActivityAdapter(instanceFromSdk);
            return true;
        }

        /// <summary>
        /// First tries a type whose simple name equals the "activity" value, then the adapter
        /// class, then the base type.
        /// </summary>
        private Type GetSubtypeToConvertTo(JObject jObj)
        {
            foreach (var t in _subtypes)
            {
                if (JsonContainsTypeName(t, jObj))
                {
                    return t;
                }
            }

            var adapterType = _subtypes.FirstOrDefault(x => x.Name == AutomationParams.ActivityAdapterClassName && _convertSubtypesOfType.IsAssignableFrom(x));
            return adapterType ?? _convertSubtypesOfType;
        }

        private static bool JsonContainsTypeName(Type t, JObject json)
        {
            var activityJson = json.Properties().FirstOrDefault(jProp => jProp.Name.Equals("activity", StringComparison.OrdinalIgnoreCase));// в jsonConfig ключ activity
            if (activityJson is null)
            {
                return false;
            }

            // Compares only the simple class name, so two types with the same name in different
            // namespaces are ambiguous; the first one listed wins.
            return t.Name.Equals(activityJson.Value.ToString(), StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
