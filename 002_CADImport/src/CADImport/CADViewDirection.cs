namespace CADImport
{
    /// <summary>
    /// Стандартные направления взгляда на модель: аксонометрия, спереди, сзади, слева, справа,
    /// сверху, снизу и изометрии
    /// </summary>
    public enum CADViewDirection
    {
        cvd_axo,
        cvd_front,
        cvd_back,
        cvd_left,
        cvd_right,
        cvd_up,
        cvd_down,
        cvd_axoiso,
        cvd_leftiso,
        cvd_rightiso
    }
}
