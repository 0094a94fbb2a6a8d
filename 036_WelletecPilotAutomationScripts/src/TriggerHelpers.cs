/*
 * Same parameter-reading logic as the activity helpers, applied to an automation definition's
 * Params and Errors with messages prefixed "Trigger error". Failures record an entry under the
 * parameter name and yield default or an empty list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Welletec.Pilot.AutomationScripts
{
	public static class TriggerHelpers
	{
		/// <summary>
		/// Возвращает значение параметра с указанным именем.
		/// </summary>
		/// <typeparam name="T">Тип значения параметра.</typeparam>
		/// <param name="definition">Экземпляр действия.</param>
		/// <param name="name">Имя параметра.</param>
		public static T GetValue<T>(this IAutomationDefinition definition, string name)
		{
			object value;
			if (definition.Params.TryGetValue(name, out value))
			{
				Type paramType = typeof(T);
				Type nullable = Nullable.GetUnderlyingType(paramType);
				if (nullable != null && nullable.IsEnum)
					paramType = nullable;
				if (paramType.IsEnum)
				{
					// Null for an enum target returns default with no error entry; for any other T
					// a null value fails the is-check below and is recorded.
					if (value == null)
						return default(T);
					try
					{
						return (T)Enum.Parse(paramType, value.ToString(), true);
					}
					catch (ArgumentException)
					{
					}
				}

				if (value is T)
				{
					return (T)value;
				}
			}

			definition.Errors[name] = $"Trigger error - missed parameter '{name}'.";
			return default(T);
		}

		/// <summary>
		/// Возвращает коллекцию значений параметра с указанным именем.
		/// </summary>
		/// <typeparam name="T">Тип значений параметра.</typeparam>
		/// <param name="definition">Экземпляр действия.</param>
		/// <param name="name">Имя параметра.</param>
		public static List<T> GetCollectionOf<T>(this IAutomationDefinition definition, string name)
		{
			object value;
			// An absent key, a null value and a non-generic runtime type (arrays included) all
			// take the error path below.
			if (definition.Params.TryGetValue(name, out value) && value != null && value.GetType().IsGenericType)
			{
				var collection = value as IEnumerable;
				if (collection != null)
				{
					var paramType = typeof(T);
					var nullable = Nullable.GetUnderlyingType(paramType);
					if (nullable != null && nullable.IsEnum)
						paramType = nullable;
					if (paramType.IsEnum)
					{
						var enumCollection = new List<T>();
						// Enum items are parsed without a catch, so one unmatched text throws out
						// of the whole call; non-enum items of another type are dropped by OfType.
						foreach (var item in collection)
						{
							if (item == null)
								enumCollection.Add(default(T));
							else
								enumCollection.Add((T)Enum.Parse(paramType, item.ToString(), true));
						}
						return enumCollection;
					}

					return collection.OfType<T>().ToList();
				}
			}

			definition.Errors[name] = $"Trigger error - missed parameter '{name}'.";
			return new List<T>();
		}
	}
}
