/*
 * Defines a sampled signal curve that is filled through Write calls carrying marker points and
 * read back by sample index, and reports its length, capacity, duration, frequency, hardware
 * channel and name; CurvePointType labels the kinds of marker points.
 */
namespace ECGSmartTrainer.Curves
{
    public enum CurvePointType : int
    {
        QRS = 0,
        Pb = 1,
        Pe = 2,
        QRSb = 3,
        QRSe = 4,
        ST1 = 5,
        Te = 6,
        Unknown = 7
    }
    public interface IBaseCurve
    {
        int Write(float[] buffer, CurvePoint[] points);
        int Write(float[] buffer, int index, CurvePoint[] points);

        int Read(ref float[] buffer, int index, int count);


        double GetDuration();

        int GetLength();

        int GetBufferLength();

        float GetFrequency();

        int GetHardwareChannel();
        void SetHardwareChannel(int value);
        
        string GetName();//аргументы для графика
    }
}
