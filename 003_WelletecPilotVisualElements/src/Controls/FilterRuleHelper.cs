using System;
using System.Linq;

namespace Welletec.Pilot.VisualElements.Controls
{
    public static class FilterRuleHelper
    {
        /// <summary>
        /// Проверяет соответствует ли объект фильтру, по следующему правилу:
        /// Фильтр обрабатывается по словам.
        /// Применяется правило И.
        /// Если найдется хотя бы одно при проверке одного или более условий то слово фильтра считается найденым в тексте.
        /// </summary>
        /// <param name="containsTextFunc"> func что проверяет есть ли значимый текст в объекте </param>
        public static bool MatchesByWords<T>(T obj, string filter, Func<T, string, bool> containsTextFunc)
        {
            // A null filter throws. A filter that is empty or only spaces gives no words, so All
            // returns true and every object matches. Only spaces separate words, so tabs stay
            // inside a word.
            return filter
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .All(filterPart => containsTextFunc(obj, filterPart));
        }
    }
}
