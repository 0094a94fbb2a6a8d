namespace Welletec.Pilot.BimServer.CollisionDetector;

/// <summary>
/// Константы
/// </summary>
public static class BimCollisionDetectorConstants /*BimCollisionDetector module internal constants */
{
	/// <summary>
	/// Дельта точности для ошибки пересечения и соприкосновения 
	/// </summary>
	public const double DEFAULT_TOLERANCE_DELTA = 0.001;
	/// <summary>
	/// Equals pi times 1e-8, so the angle tolerance is one hundred-millionth of a half turn.
	/// </summary>
	public const double ANGLE_EPSILON = 3.141592653589793e-08;
	/// <summary>
	/// максимальное число граней солида, для вычисления операции - пересечения двух солидов.
	/// </summary>
	public const int MAX_FACES_TO_GET_INTERSECTION_SOLID = 1500;
}
