using System.Collections.Generic;
using Net;

namespace Welletec.Pilot.BimServer.CollisionDetector;

public static class SolidHelpers
{
	/// <summary>
	/// Добавить все элементы списка в рапарамв
	/// </summary>
	public static RparrayMbSolid FromList(this List<MbSolid> solids)
	{
		// Elements are added in list order; an empty list yields an empty array.
		var target = new RparrayMbSolid(0ul, (ushort)1);
		foreach (var s in solids)
		{
			target.Add(s);
		}

		return target;
	}
}
