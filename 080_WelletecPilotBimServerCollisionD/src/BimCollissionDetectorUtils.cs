using System;
using System.IO;
using Net;
using Xbim.Common.Geometry;

namespace Welletec.Pilot.BimServer.CollisionDetector
{
    /// <summary>
    /// Помощники детектора коллизий: габариты, матрицы размещения (16 чисел, как их пишет
    /// BimTessellationCreator.MatrixToArray: элемент (строка j, столбец i) в позиции j + 4i,
    /// перенос - в строке 3), отладочная запись пар в файлы.
    /// </summary>
    internal static class BimCollissionDetectorUtils
    {
        /// <summary>Пересекаются ли габариты, расширенные на delta с каждой стороны.</summary>
        public static bool IsBBoxInsersects(XbimRect3D first, XbimRect3D second, double delta)
        {
            return first.X - delta <= second.X + second.SizeX + delta && second.X - delta <= first.X + first.SizeX + delta &&
                   first.Y - delta <= second.Y + second.SizeY + delta && second.Y - delta <= first.Y + first.SizeY + delta &&
                   first.Z - delta <= second.Z + second.SizeZ + delta && second.Z - delta <= first.Z + first.SizeZ + delta;
        }

        /// <summary>Пересекаются ли габариты (касание считается пересечением); так их сравнивает BimGeometryCreator.</summary>
        public static bool IsBBoxInsersects(this XbimRect3D first, XbimRect3D second) => IsBBoxInsersects(first, second, 0);

        /// <summary>Матрица размещения ядра C3D из массива размещения (null - единичная).</summary>
        public static MbMatrix3D ArrayTransformMatrix(double[] placement)
        {
            var matrix = new MbMatrix3D();
            if (placement == null || placement.Length != 16)
                return matrix;
            for (uint i = 0; i < 4; i++)
                for (uint j = 0; j < 4; j++)
                    matrix.El(j, i, placement[j + i * 4]);
            return matrix;
        }

        /// <summary>Та же матрица размещения в виде XbimMatrix3D (перенос в OffsetX/Y/Z).</summary>
        public static XbimMatrix3D TArrayTransformMatrix(double[] placement)
        {
            if (placement == null || placement.Length != 16)
                return XbimMatrix3D.Identity;
            return new XbimMatrix3D(
                placement[0], placement[4], placement[8], placement[12],
                placement[1], placement[5], placement[9], placement[13],
                placement[2], placement[6], placement[10], placement[14],
                placement[3], placement[7], placement[11], placement[15]);
        }

        /// <summary>
        /// Переносит солид так, чтобы центр его габарита оказался в начале координат, и возвращает
        /// размещение, которое ставит его обратно.
        /// </summary>
        public static double[] ReduceSolidCoodrinates(MbSolid solid)
        {
            var cube = new MbCube();
            solid.AddYourGabaritTo(cube);
            var centre = cube.Centre();
            solid.Move(new MbVector3D(-centre.GetX(), -centre.GetY(), -centre.GetZ()));
            var placement = ModelPartPlacementIdentity();
            placement[3] = centre.GetX();
            placement[7] = centre.GetY();
            placement[11] = centre.GetZ();
            return placement;
        }

        private static double[] ModelPartPlacementIdentity() => BimUtils.ModelPartPlacement.CreateIdentityMatrix();

        /// <summary>Отладка: если задана папка, записывает сетки пары в файлы C3D в её подпапку пары.</summary>
        public static void SaveMeshCollisionToFile(CandidateGeometry first, CandidateGeometry second, string saveDirectory)
        {
            if (string.IsNullOrEmpty(saveDirectory))
                return;
            var directory = GetDebugDirectory(saveDirectory, first, second);
            for (var i = 0; i < first.DeserializedMeshes.Count; i++)
                SaveItem(first.DeserializedMeshes[i].GetMbItem(), Path.Combine(directory, $"first_{i}.c3d"));
            for (var i = 0; i < second.DeserializedMeshes.Count; i++)
                SaveItem(second.DeserializedMeshes[i].GetMbItem(), Path.Combine(directory, $"second_{i}.c3d"));
        }

        /// <summary>Отладка: если задана папка, записывает солиды пары в файлы C3D в её подпапку пары.</summary>
        public static void SaveSolidCollisionToFile(CandidateGeometry first, CandidateGeometry second, string saveDirectory)
        {
            if (string.IsNullOrEmpty(saveDirectory))
                return;
            var directory = GetDebugDirectory(saveDirectory, first, second);
            SaveItem(first.Solid.GetMbItem(), Path.Combine(directory, "first.c3d"));
            SaveItem(second.Solid.GetMbItem(), Path.Combine(directory, "second.c3d"));
        }

        private static string GetDebugDirectory(string saveDirectory, CandidateGeometry first, CandidateGeometry second)
        {
            var directory = Path.Combine(saveDirectory, $"{first.Item.NodeId.NodeId}_{second.Item.NodeId.NodeId}");
            Directory.CreateDirectory(directory);
            return directory;
        }

        private static void SaveItem(MbItem item, string fileName)
        {
            var data = capi_serialize_c.Serialize(item, out _, out var size);
            if (size > 0)
                File.WriteAllBytes(fileName, data);
        }
    }
}
