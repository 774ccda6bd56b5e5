/*
 * Three-byte device frame: a start token and two lost-count bytes.
 */
namespace ECGSmartTrainer;

internal struct EXLostFramesFrame {
    internal byte StartToken;           // A7
    internal byte LostCount0;
    internal byte LostCount1;
}
