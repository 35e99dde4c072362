/*
 * Lays out an ordered list of child models in two passes. Measure, given the size the parent
 * offers, resolves this list's own width and height from FixedSize, FillParent or WrapContent,
 * measures the children along the way, and stores the result in MeasuredSize. Arrange then reads
 * the MeasuredSize and Margin of each child to set its Position inside this list's padding.
 * Measure must run before Arrange. With Horizontal orientation Arrange places the children one
 * below another, and with Vertical one beside another.
 */
using System.Collections.Generic;

namespace Pelredex.GraphicsModel
{
    class ListModel : BaseModel
    {
        internal PelredexOrientation Orientation { get; set; }

        /// <summary>
        /// Insertion order is layout order; AddChild with an index inserts there, so the index must
        /// lie between 0 and the current count.
        /// </summary>
        private List<BaseModel> _children = new List<BaseModel>();

        internal void AddChild(BaseModel model)
        {
            _children.Add(model);
        }

        internal void AddChild(BaseModel model, int index)
        {
            _children.Insert(index, model);
        }

        internal void RemoveChild(BaseModel model)
        {
            _children.Remove(model);
        }

        /// <summary>
        /// The axis named by Orientation is resolved first, because the children must be measured
        /// with that resolved value before the other axis can be read from their sizes.
        /// </summary>
        internal override void Measure(PelredexSize size)
        {
            // 測定値を初期化
            double width  = 0.0;
            double height = 0.0;
            // wcw and wch are the content width and height passed to children: the resolved size
            // minus padding, clamped to zero.
            double wcw    = 0.0;
            double wch    = 0.0;

            if (Orientation == PelredexOrientation.Horizontal)
            {
                // 横幅を計算
                // 親の長さ Size.Widthに依存関係あり（FillParent）
                // 子の長さ Size.Widthに依存関係なし（FixedSize, WrapContent）
                switch (HorizontalSizeComputing)
                {
                    case PelredexSizeComputing.FixedSize:
                        width = Size.Width.Norm();
                        break;
                    case PelredexSizeComputing.FillParent:
                        // Example: an offered width of 100 with margins of 5 and 5 gives 90.
                        width = (size.Width - Margin.Left - Margin.Right).Norm();
                        break;
                    case PelredexSizeComputing.WrapContent:
                        // Takes the widest child, margins included; FillParent children are
                        // skipped because their width depends on this one.
                        foreach (var child in _children)
                        {
                            if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent) // 親の長さに依存している子をここで排除する
                            {
                                child.Measure(new PelredexSize(0, 0)); // 子の長さ Size.Widthに依存関係がない
                                double chw =  child.Margin.Left + child.MeasuredSize.Width +  child.Margin.Right;
                                if (width < chw)
                                    width = chw;
                            }
                        }
                        width += Padding.Left + Padding.Right;
                        break;
                }
                // 横幅の子要素に渡す値を計算 親から転送してきた余白等を引く
                wcw = (width - Padding.Left - Padding.Right).Norm();
                // 計算された横幅をもとに、子要素の測定を開始する
                if (HorizontalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    // Non-FillParent children were already measured above with a zero size, so
                    // only FillParent children are measured here, now with the real content width.
                    // Example: width 90 with padding 10 and 10 gives wcw 70.
                    foreach (var child in _children)
                    {
                        if (child.HorizontalSizeComputing == PelredexSizeComputing.FillParent) // 親の長さに依存している子をここで試行する
                            child.Measure(new PelredexSize(wcw, 0)); // 横幅が親に依存している子に渡した横幅はあてにならない。もう一度測定。
                    }
                }
                else
                {
                    // For FixedSize or FillParent every child is measured exactly once with wcw.
                    foreach (var child in _children)
                    {
                        child.Measure(new PelredexSize(wcw, 0));
                    }
                }
                // 縦幅を計算
                // 横向きのListModelでパラメータが　FillParentに依存している場合、FillParentの子には多大な影響を及ぼす
                // 子の高さを読むより前に子の長さを設定する必要があるため
                switch (VerticalSizeComputing)
                {
                    case PelredexSizeComputing.FillParent:
                        height = (size.Height - Margin.Top - Margin.Bottom).Norm();
                        break;
                    case PelredexSizeComputing.WrapContent:
                        // Sums the heights from the width pass, skipping FillParent children, so
                        // this only works after the children were measured above.
                        foreach (var child in _children)
                        {
                            if (child.VerticalSizeComputing != PelredexSizeComputing.FillParent) // 親の長さに依存している子をここで排除する
                                height += child.MeasuredSize.Height;
                                
                        }
                        height += Padding.Top + Padding.Bottom;
                        break;
                    case PelredexSizeComputing.FixedSize:
                        height = Size.Height.Norm();
                        break;
                }
             }
            else // PelredexOrientation.Vertical
            {
                // 縦幅を計算
                switch (VerticalSizeComputing)
                {
                    case PelredexSizeComputing.FixedSize:
                        height = Size.Height.Norm();
                        break;
                    case PelredexSizeComputing.FillParent:
                        height = (size.Height - Margin.Top - Margin.Bottom).Norm();
                        break;
                    case PelredexSizeComputing.WrapContent:
                        // Same as the horizontal case with the axes swapped: the tallest child
                        // plus its margins, then padding.
                        foreach (var child in _children)
                        {
                            if (child.VerticalSizeComputing != PelredexSizeComputing.FillParent)
                            {
                                child.Measure(new PelredexSize(0, 0));
                                double chh = child.Margin.Top + child.MeasuredSize.Height + child.Margin.Bottom;
                                if (height < chh)
                                    height = chh;
                            }
                        }
                        height += Padding.Top + Padding.Bottom;
                        break;
                }

                // 縦幅の子要素に渡す値を計算
                wch = (height - Padding.Top - Padding.Bottom).Norm();
                // 計算された縦幅をもとに、子要素の測定を開始する
                if (VerticalSizeComputing == PelredexSizeComputing.WrapContent)
                {
                    foreach (var child in _children)
                    {
                        if (child.VerticalSizeComputing == PelredexSizeComputing.FillParent)
                            child.Measure(new PelredexSize(0,wch));
                    }
                }
                else
                {
                    foreach (var child in _children)
                    {
                        child.Measure(new PelredexSize(0, wch));
                    }
                }
                // 横幅を計算
                // 縦向きのListModelでパラメータが　FillParentに依存している場合、FillParentの子には多大な影響を及ぼす
                // 子の高さを読むより前に子の長さを設定する必要があるため
                switch (HorizontalSizeComputing)
                {
                    case PelredexSizeComputing.FixedSize:
                        width = Size.Width.Norm();
                        break;
                    case PelredexSizeComputing.FillParent:
                        width = (size.Width - Margin.Left - Margin.Right).Norm();
                        break;
                    case PelredexSizeComputing.WrapContent:
                        // Widths are summed because Arrange places the children side by side in
                        // this orientation.
                        foreach (var child in _children)
                        {
                            if (child.HorizontalSizeComputing != PelredexSizeComputing.FillParent) // 親の長さに依存している子をここで排除する
                                width += child.MeasuredSize.Width;

                        }
                        width += Padding.Left + Padding.Right;
                        break;
                }
            }
            // サイズを確定させる
            MeasuredSize = new PelredexSize(width, height);
        }
        
        /// <summary>
        /// Depends on MeasuredSize from an earlier Measure. Each child is arranged before its own
        /// Position is set, and positions are offsets from this list's top-left corner.
        /// </summary>
        internal override void Arrange()
        {
            // 子を配置する座標を計算する
            double width  = MeasuredSize.Width  - Padding.Left - Padding.Right;
            double height = MeasuredSize.Height - Padding.Top  - Padding.Bottom;

            if (Orientation == PelredexOrientation.Horizontal)
            {
                // offset moves down the list, advanced by each child's height plus its top and
                // bottom margins.
                double offset = Padding.Top;
                foreach (var child in _children)
                {
                    child.Arrange();
                    // surplus is the free horizontal room beside the child, clamped to zero.
                    // Example: content width 70, margins 0, child width 30 give 40; Center shifts
                    // the child 20, Right 40, Left 0.
                    double surplus = (width - child.Margin.Left - child.MeasuredSize.Width - child.Margin.Right).Norm();

                    switch (child.HorizontalAlignment)
                    {
                        case PelredexHorizontalAlignment.Center:
                            surplus /= 2;
                            break;
                        case PelredexHorizontalAlignment.Right:
                            break;
                        case PelredexHorizontalAlignment.Left:
                            surplus = 0;
                            break;
                    }
                    child.Position = new PelredexPoint (Padding.Left + child.Margin.Left + surplus, offset + child.Margin.Top);
                    offset += child.Margin.Top + child.MeasuredSize.Height + child.Margin.Bottom;
                }
            }
            else
            {
                // offset moves across the list, advanced by each child's width plus its left and
                // right margins.
                double offset = Padding.Left;
                foreach (var child in _children)
                {
                    child.Arrange();
                    // Mirrors the horizontal case on the vertical axis: Center halves the free
                    // height, Bottom keeps all of it, Top drops it.
                    double surplus = (height - child.Margin.Top - child.MeasuredSize.Height - child.Margin.Bottom).Norm();

                    switch (child.VerticalAlignment)
                    {
                        case PelredexVerticalAlignment.Center:
                            surplus /= 2;
                            break;
                        case PelredexVerticalAlignment.Bottom:
                            break;
                        case PelredexVerticalAlignment.Top:
                            surplus = 0;
                            break;
                    }
                    child.Position = new PelredexPoint(offset + child.Margin.Left, Padding.Top + child.Margin.Top + surplus);
                    offset += child.Margin.Left + child.MeasuredSize.Width + child.Margin.Right;
                }
            }
        }
    }
}
