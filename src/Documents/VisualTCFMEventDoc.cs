/*
 * Display models: VisualTCFMEventDoc is one indexed, dated event with a type string and a list of
 * VisualTCFMDetailDoc rows, and each row holds a number plus state, rate, offset and width values,
 * each paired with a Brush for its color.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Aquarel_plus.Documents
{
    public class VisualTCFMDetailDoc
    {
        public int Num { get; set; }
        public string State { get; set; }
        public Brush StateColor { get; set; }

        public decimal Rate { get; set; }
        public Brush RateColor { get; set; }

        public int Offset { get; set; }
        public Brush OffsetColor { get; set; }

        public decimal Width { get; set; }
        public Brush WidthColor { get; set; }
    }

    public class VisualTCFMEventDoc
    {
        public int Index { get; set; }

        public string Type { get; set; }

        public DateTime Date { get; set; }

        public List<VisualTCFMDetailDoc> Details { get; set; }
    }
}
