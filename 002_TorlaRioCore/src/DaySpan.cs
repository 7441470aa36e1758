/*
 * A unit paired with a signed count, applied to dates by DayExtensions.AddSpan.
 */
namespace TorlaRio.Core {
    public struct DaySpan {
        public DaySpan(DayUnit unit, int value) : this() {
            Unit = unit;
            Value = value;
        }

        public DayUnit Unit { get; set; }
        public int Value { get; set; }
    }
}
