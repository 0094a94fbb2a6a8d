namespace Welletec.Pilot.BimServer.ParserOther3D.C3D
{
    public static class C3DConstants
    {
        /// <summary>
        /// Values here mirror kernel tolerances; METRIC_PRECISION is the one passed to
        /// BimSolidStorage.SetPrecision.
        /// </summary>
        public const double M_1_SQRTPI = 0.56418958354775628695; // 1/sqrt(pi)
        public const double M_FI = 1.618033988749895; // (1 + sqrt(5)) / 2

        /// <summary>
        /// Millimetres per inch, so an inch value times 25.4 gives millimetres.
        /// </summary>
        public const double MM_INCH = 25.4; // Дюйм в милиметрах

        public const double EPSILON = 1.0e-10; // Ффективный ноль 10E-10
        public const double MAXIMON = 1.0e+10; // Ффективная бесконечность 10E10

        public const double MAX_OVERALL_DIM = 1.0e+12; // Максимальный габарит 10E12

        public const double DETERMINANT_MAX = 1.0e+137; // Порог на слишком не малый определитель иначе сингулярность
        public const double DETERMINANT_MIN = 1.0e-171; // Порог на слишком малый определитель иначе сингулярность

        public const double NULL_EPSILON = 1.0e-30; // Малое число
        public const double NULL_REGION = 1.0e-20; // Понимание за ноль

        public const double DOUBLE_EPSILON = 1.0e-16;
        public const double DOUBLE_REGION = 1.0e-15;

        public const double EXTENT_EQUAL = 1.0e-14; // Дельта для габаритов множеств, оно равно
        public const double EXTENT_EPSILON = 1.0e-12; // Дельта для габаритов множеств, различия почти не видно
        public const double EXTENT_REGION = 1.0e-11; // Дельта для габаритов множеств, оно еще достаточно велико

        public const double LENGTH_EPSILON = 1.0e-10; // Дельта для длин
        public const double LENGTH_REGION = 1.0e-09; // Длина которую еще как-то можно понимать

        public const double METRIC_EPSILON = 1.0e-08; // Метрическая дельта
        public const double METRIC_REGION = 1.0e-07; // Метрическая дельта, она еще достаточно велика
        /// <summary>
        /// 1e-6 in model units; this is the tolerance used when the binary solid and mesh data are
        /// written.
        /// </summary>
        public const double METRIC_PRECISION = 1.0e-06; // Метрическая точность для записи в модель бинарных данных
        public const double METRIC_ACCURACY = 1.0e-05; // Метрическая точность
        public const double METRIC_NEAR = 1.0e-04; // Метрическая дельта, она достаточно велика

        public const double PARAM_EPSILON = 1.0e-08; // Параметрическая дельта
        public const double PARAM_REGION = 1.0e-07; // Параметрическая дельта, она еще достаточно велика
        public const double PARAM_PRECISION = 1.0e-06; // Параметрическта точность для записи в модель бинарных данных
        public const double PARAM_ACCURACY = 1.0e-05; // Параметрическая точность
        public const double PARAM_NEAR = 1.0e-04; // Параметрическая дельта, она достаточно велика

        public const uint FAIR_MAX_DEGREE = 11; // Максимальная степень кривых Безье после сглаживания ( .FAIRCUR )

        public const double M_PI2 = System.Math.PI * 2; // 360 градусов в радианах
        public const double M_DEGRAD = System.Math.PI / 180.0; // Радианы градуса
        public const double M_RADDEG = 180.0 / System.Math.PI; // Градусы радиана

        /// <summary>
        /// Serves as an "unset" value; any real coordinate compares greater than it.
        /// </summary>
        public const double UNDEFINED_DBL = double.MinValue;

        /// <summary>
        /// About 0.1257 radians, which is 7.2 degrees.
        /// </summary>
        public const double DEVIATION_SAG = 0.04 * System.Math.PI;

        /// <summary>
        /// Equals pi times 1e-8.
        /// </summary>
        public const double ANGLE_EPSILON = 0.00000003141592653589793238462643383279502884197169399;
        /// <summary>
        /// Equals 4 times pi times 1e-7, about 1.2566e-6 radians.
        /// </summary>
        public const double ANGLE_REGION = 0.00000125663706143591729538505735331;
    }
}
