using System;
using System.Collections.Generic;
using Welletec.Pilot.BimUtils;
using Welletec.Pilot.DataClasses;

namespace Welletec.Pilot.BimServer.CollisionDetector;

/// <summary>
/// Интерфейс детектора коллизий.
/// </summary>
public interface IBimCollisionDetector : IDisposable
{
	/// <summary>
	/// Метод поиска коллизий.
	/// </summary>
	/// <param name="arguments">Аргументы на сравнение.</param>
	/// <returns>Список guid объектов, имеющих коллизии.</returns>
	 List<Guid> DetectCollision(BimCollissionDetectorArguments arguments);

	/// <summary>
	/// Параметры запуска детектора.
	/// </summary>
	CollisionDetectorParams Parameters { get; }
}

/// <summary>
/// Helper для обработки поиска сравниваемых объектов.
/// </summary>
public interface IBimCollisionDetectorSearchHelper
{
	/// <summary>
	/// Находит список бим-объектов, необходимых для обработки.
	/// </summary>
	/// <param name="sources">Изначальный список пиловских объектов.</param>
	/// <param name="includeDescendants">Включать в поиск потомков.</param>
	/// <returns>Список бим-объектов, необходимых для обработки.</returns>
	HashSet<IfcNodeId> GetSearchResult(List<INObject> sources, bool includeDescendants);
}
