namespace Welletec.Pilot.BimServer.ParserCloudPoints.E57
{
    /// <summary>
    /// The point properties an E57 point record can hold (the child element names of an E57
    /// point prototype).
    /// </summary>
    enum PointPropertySemantics
    {
        CartesianX,
        CartesianY,
        CartesianZ,
        CartesianInvalidState,
        SphericalRange,
        SphericalAzimuth,
        SphericalElevation,
        SphericalInvalidState,
        RowIndex,
        ColumnIndex,
        ReturnIndex,
        ReturnCount,
        TimeStamp,
        IsTimeStampInvalid,
        Intensity,
        IsIntensityInvalid,
        ColorRed,
        ColorGreen,
        ColorBlue,
        IsColorInvalid,
        NormalX,
        NormalY,
        NormalZ,
        Classification
    }
}
