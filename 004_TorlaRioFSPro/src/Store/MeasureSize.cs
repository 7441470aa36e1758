/*
 * Holds a length that is always stored in points in Value, while Unit picks how it is shown or
 * edited. There are 72 points to the inch and 2.54 cm to the inch.
 */
using TorlaRio.FSPro.Enums;
using System;
using System.Xml.Serialization;

namespace TorlaRio.FSPro.Store
{
  [Serializable]
  public class MeasureSize
  {
    [XmlAttribute]
    public float Value { get; set; }

    /// <summary>
    /// UnitValue is derived from Value, so it is not serialized. For example, Value 144 reads as 2
    /// in Inches or 5.08 in Centimeters, and writing 2.54 in Centimeters stores 72.
    /// </summary>
    [XmlIgnore]
    public float UnitValue
    {
      get => MeasureSize.PointToUnit(this.Value , this.Unit);
      set => this.Value = MeasureSize.UnitToPoint(value , this.Unit);
    }

    [XmlAttribute]
    public MeasureUnit Unit { get; set; }

    public MeasureSize(float pointValue)
    {
      this.Value = pointValue;
      this.Unit = MeasureUnit.Points;
    }

    /// <summary>
    /// XmlSerializer needs a parameterless constructor.
    /// </summary>
    public MeasureSize()
    {
    }

    public float ValueInUnit(MeasureUnit unit) => MeasureSize.PointToUnit(this.Value , unit);

    private static float PointToUnit(float pointValue , MeasureUnit unit)
    {
      switch (unit)
      {
        case MeasureUnit.Inches:
          return pointValue / 72f;
        case MeasureUnit.Centimeters:
          return pointValue / 72f * 2.54f;
        default:
          return pointValue;
      }
    }

    private static float UnitToPoint(float unitValue , MeasureUnit unit)
    {
      switch (unit)
      {
        case MeasureUnit.Inches:
          return unitValue * 72f;
        case MeasureUnit.Centimeters:
          return unitValue * 72f / 2.54f;
        default:
          return unitValue;
      }
    }
  }
}
