using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Polenter.Serialization.Advanced;
using Polenter.Serialization.Advanced.Serializing;

namespace Draw2Me
{
    /// <summary>
    /// One finger's touch in a recorded frame, with the brush it drew with.
    /// </summary>
    public class SimpleTouchPoint
    {
        public Point TPoint { get; set; }
        public int DeviceID { get; set; }
        public TouchAction TAction { get; set; }
        public Color BrushColor { get; set; }
        public double BrushSize { get; set; }
    }

    /// <summary>
    /// A drawing recorded as it is drawn: the touches of each frame and the frame's time in milliseconds.
    /// An erase is a frame with no touches.
    /// </summary>
    public class SimpleRecordedTouchPoint
    {
        public List<List<SimpleTouchPoint>> PointList { get; set; } = new List<List<SimpleTouchPoint>>();
        public List<double> MilliSecList { get; set; } = new List<double>();
        public string backgroundImage { get; set; }
        public string imageNumOrLink { get; set; }

        public void Add(TouchPointCollection touchPoints, double milliSec, Color brushColor, double brushSize)
        {
            var frame = new List<SimpleTouchPoint>();
            if (touchPoints != null)
            {
                foreach (TouchPoint touch in touchPoints)
                {
                    frame.Add(new SimpleTouchPoint { TPoint = touch.Position, DeviceID = touch.TouchDevice.Id, TAction = touch.Action, BrushColor = brushColor, BrushSize = brushSize });
                }
            }
            PointList.Add(frame);
            MilliSecList.Add(milliSec);
        }

        public void Clear()
        {
            PointList.Clear();
            MilliSecList.Clear();
        }

        /// <summary>
        /// Makes what this recording left on screen the opening picture of the next one: the frames up to its
        /// last erase go, and the rest are drawn at time 0.
        /// </summary>
        public void SetTimetoZero()
        {
            int kept = PointList.FindLastIndex(frame => frame.Count == 0) + 1;
            PointList.RemoveRange(0, kept);
            MilliSecList.RemoveRange(0, kept);
            for (int i = 0; i < MilliSecList.Count; i++)
            {
                MilliSecList[i] = 0;
            }
        }
    }

    /// <summary>
    /// Finds only the types that a drawing is made of, so that reading a drawing from elsewhere creates nothing else.
    /// </summary>
    public class DrawTypeNameConverter : ITypeNameConverter
    {
        private static readonly Type[] DrawTypes =
        {
            typeof(SimpleRecordedTouchPoint), typeof(List<List<SimpleTouchPoint>>), typeof(List<SimpleTouchPoint>),
            typeof(SimpleTouchPoint), typeof(List<double>), typeof(Point), typeof(TouchAction), typeof(Color),
            typeof(double), typeof(int), typeof(byte), typeof(string)
        };

        private readonly TypeNameConverter converter = new TypeNameConverter();

        public string ConvertToTypeName(Type type)
        {
            return converter.ConvertToTypeName(type);
        }

        public Type ConvertToType(string typeName)
        {
            Type type = converter.ConvertToType(typeName);
            if (Array.IndexOf(DrawTypes, type) < 0)
            {
                throw new InvalidDataException("Not a drawing: " + typeName);
            }
            return type;
        }
    }
}
