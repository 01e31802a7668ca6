/*
 * Holds a coarse grid of Node values (5×5 or 3×3 areas) and expands it into the dense node grid of
 * a FullDisplay. The constructor sizes the arrays and places each area at fixed node coordinates.
 * Setting MonitorResolution afterwards recomputes those coordinates from the resolution.
 * ToFullDisplay puts each area node at its coordinate and fills every cell between neighbouring
 * areas by bilinear interpolation through LinearArea. It then extends the outermost rows and
 * columns to the grid edges with CopyNode copies. Every step handles the same pattern keys: 0–255,
 * 511, 767 and 1023.
 */
using System;
using System.Drawing;

namespace UniformityCompensation
{
    public class CompactDisplay
    {
        /// <summary>
        /// Area nodes indexed [horizontal area, vertical area]; these are the corner values
        /// LinearArea interpolates between.
        /// </summary>
        public Node[,] Area;
        /// <summary>
        /// Set to false for every area by the constructor.
        /// </summary>
        public bool[,] MeasureComplete;
        /// <summary>
        /// Node-grid coordinates in FullDisplay.Disrict where each area lands. X depends only on
        /// the first index and Y only on the second, so the points form a rectangular lattice; the
        /// interpolation loops rely on this when they read endX from [h + 1, v] and endY from [h, v
        /// + 1].
        /// </summary>
        public Point[,] AreaPosition;

        private int hAreaQty;
        private int vAreaQty;

        /// <summary>
        /// Assigning a resolution replaces the constructor's fixed AreaPosition values, so the grid
        /// layout depends on whether and when this setter is called before ToFullDisplay.
        /// </summary>
        public Size MonitorResolution
        {
            get
            {
                return m_MonitorResolution;
            }
            set
            {
                m_MonitorResolution = value;
                if (m_CompactDisplayType == CompactDisplayType._5x5)
                {
                    for (int i = 0; i < hAreaQty; i++)
                    {
                        for (int j = 0; j < vAreaQty; j++)
                        {
                            Point p = new Point();
                            // Width / 64 / 10 × (2i + 1): with width 3840 this is 6 × 1, 3, 5, 7,
                            // 9 = 6, 18, 30, 42, 54. Height 2160 gives 3.375 × the same odd
                            // factors, which round to 3, 10, 17, 24 and 30. Both match the
                            // constructor's fixed 5x5 positions.
                            p.X = (int)Math.Round(MonitorResolution.Width / 64.0 / 10 * (2 * i + 1), 0);
                            p.Y = (int)Math.Round(MonitorResolution.Height / 64.0 / 10 * (2 * j + 1), 0);
                            AreaPosition[i, j] = p;
                        }
                    }
                }
                else if (m_CompactDisplayType == CompactDisplayType._3x3)
                {
                    for (int i = 0; i < hAreaQty; i++)
                    {
                        for (int j = 0; j < vAreaQty; j++)
                        {
                            Point p = new Point();
                            // Width is divided by 64.0 before the area spacing, as in the 5x5
                            // branch, so with width 1920: 1920/64/6 = 5, giving X = 5, 15, 25.
                            p.X = (int)Math.Round(MonitorResolution.Width / 64.0 / 6.0 * (2 * i + 1), 0);
                            p.Y = (int)Math.Round(MonitorResolution.Height / 64.0 / 6.0 * (2 * j + 1), 0);
                            AreaPosition[i, j] = p;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Left at its default, the first member _5x5, when the constructor receives a horizontal
        /// count other than 5 or 3.
        /// </summary>
        private CompactDisplayType m_CompactDisplayType;
        private Size m_MonitorResolution;

        private enum CompactDisplayType
        {
            _5x5,
            _3x3
        }

        /// <summary>
        /// Only the horizontal count selects the layout; the vertical count just sizes the arrays.
        /// The position switches below cover area indices 0–4 (5x5) or 0–2 (3x3).
        /// </summary>
        public CompactDisplay(int pHorAreaQty, int pVerAreaQty)
        {
            //設置鄰距
            if (pHorAreaQty == 5)
            {
                m_CompactDisplayType = CompactDisplayType._5x5;
            }
            else if (pHorAreaQty == 3)
            {
                m_CompactDisplayType = CompactDisplayType._3x3;
            }

            //設置陣列數量
            hAreaQty = pHorAreaQty;
            vAreaQty = pVerAreaQty;
            
            //定義陣列
            this.Area = new Node[hAreaQty, vAreaQty];
            MeasureComplete = new bool[hAreaQty, vAreaQty];
            AreaPosition = new Point[hAreaQty, vAreaQty];

            //初始化陣列
            for (int i = 0; i < hAreaQty; i++)
            {
                for (int j = 0; j < vAreaQty; j++)
                {
                    Area[i, j] = new Node();
                    MeasureComplete[i, j] = false;
                }
            }
            // Fixed default positions, used until MonitorResolution is assigned.
            if (m_CompactDisplayType == CompactDisplayType._5x5)
            {
                //設置陣列位置
                for (int i = 0; i < hAreaQty; i++)
                {
                    for (int j = 0; j < vAreaQty; j++)
                    {
                        Point p = new Point();
                        switch (i)
                        {
                            case 0:
                                p.X = 6;
                                break;
                            case 1:
                                p.X = 18;
                                break;
                            case 2:
                                p.X = 30;
                                break;
                            case 3:
                                p.X = 42;
                                break;
                            case 4:
                                p.X = 54;
                                break;
                        }
                        switch (j)
                        {
                            case 0:
                                p.Y = 3;
                                break;
                            case 1:
                                p.Y = 10;
                                break;
                            case 2:
                                p.Y = 17;
                                break;
                            case 3:
                                p.Y = 24;
                                break;
                            case 4:
                                p.Y = 30;
                                break;
                        }

                        AreaPosition[i, j] = p;
                    }
                }
            }
            else if (m_CompactDisplayType == CompactDisplayType._3x3)
            {
                //設置陣列位置
                for (int i = 0; i < hAreaQty; i++)
                {
                    for (int j = 0; j < vAreaQty; j++)
                    {
                        Point p = new Point();
                        switch (i)
                        {
                            case 0:
                                p.X = 10;
                                break;
                            case 1:
                                p.X = 30;
                                break;
                            case 2:
                                p.X = 50;
                                break;
                        }
                        switch (j)
                        {
                            case 0:
                                p.Y = 5;
                                break;
                            case 1:
                                p.Y = 17;
                                break;
                            case 2:
                                p.Y = 29;
                                break;
                        }

                        AreaPosition[i, j] = p;
                    }
                }
            }
        }

        /// <summary>
        /// 複製node
        /// </summary>
        /// <param name="pNode"></param>
        /// <returns></returns>
        public Node CopyNode(Node pNode)
        {
            Node newNode = new Node();
            double x, y, z;
            pNode.GetPatternXYZ(511, out x, out y, out z);
            newNode.setPatternXYZ(511, x, y, z);
            pNode.GetPatternXYZ(767, out x, out y, out z);
            newNode.setPatternXYZ(767, x, y, z);
            pNode.GetPatternXYZ(1023, out x, out y, out z);
            newNode.setPatternXYZ(1023, x, y, z);
            for (int i = 0; i < 256; i++)
            {
                pNode.GetPatternXYZ(i, out x, out y, out z);
                newNode.setPatternXYZ(i, x, y, z);
            }
            return newNode;
        }

        /// <summary>
        /// 透過x,y百分比取得插補後的Node
        /// </summary>
        /// <param name="pXL"></param>
        /// <param name="pXR"></param>
        /// <param name="pYU"></param>
        /// <param name="pYB"></param>
        /// <param name="pXPercentage"></param>
        /// <param name="pYPercentage"></param>
        /// <returns></returns>
        public Node LinearArea(int pXL, int pXR, int pYU, int pYB, double pXPercentage, double pYPercentage)
        {
            Point pLU_Point = new Point(pXL, pYU);
            Point pRB_Point = new Point(pXR, pYB);
            return LinearArea(pLU_Point, pRB_Point, pXPercentage, pYPercentage);
        }

        /// <summary>
        /// Signature of the per-channel bilinear blend: four corner values plus the x and y
        /// fractions.
        /// </summary>
        private delegate double AVGDeg(double LU, double RU, double LB, double RB, double Xper, double Yper);
        /// <summary>
        /// 透過x,y百分比取得插補後的Node
        /// </summary>
        /// <param name="pLU_Point"></param>
        /// 左上點
        /// <param name="pRB_Point"></param>
        /// 右下點
        /// <param name="pXPercentage"></param>
        /// 內插百分比
        /// <param name="pYPercentage"></param>
        /// 內插百分比
        /// <returns></returns>
        public Node LinearArea(Point pLU_Point, Point pRB_Point, double pXPercentage, double pYPercentage)
        {
            //宣告Node
            Node node = new Node();
            // The corner names use U for the horizontal and V for the vertical step: U1V0 is
            // right-upper and U0V1 is left-lower.
            Node U0V0 = Area[pLU_Point.X, pLU_Point.Y];
            Node U1V0 = Area[pRB_Point.X, pLU_Point.Y];
            Node U0V1 = Area[pLU_Point.X, pRB_Point.Y];
            Node U1V1 = Area[pRB_Point.X, pRB_Point.Y];
            //Lambda表達式
            AVGDeg AVGDeg = (double pLU, double pRU, double pLB, double pRB, double xPer, double yPer) =>
            {
                double UPer = pLU * (1 - xPer) + pRU * xPer;
                double DPer = pLB * (1 - xPer) + pRB * xPer;
                return UPer * (1 - yPer) + DPer * yPer;
            };
            // These variables are reused for each pattern; each block fills them from all four
            // corners before they are blended.
            double U0V0_RX, U0V0_GY, U0V0_BZ;
            double U1V0_RX, U1V0_GY, U1V0_BZ;
            double U0V1_RX, U0V1_GY, U0V1_BZ;
            double U1V1_RX, U1V1_GY, U1V1_BZ;
            //RXYZ
            U0V0.GetPatternXYZ(511, out U0V0_RX, out U0V0_GY, out U0V0_BZ);
            U1V0.GetPatternXYZ(511, out U1V0_RX, out U1V0_GY, out U1V0_BZ);
            U0V1.GetPatternXYZ(511, out U0V1_RX, out U0V1_GY, out U0V1_BZ);
            U1V1.GetPatternXYZ(511, out U1V1_RX, out U1V1_GY, out U1V1_BZ);
            node.setPatternXYZ(511, AVGDeg(U0V0_RX, U1V0_RX, U0V1_RX, U1V1_RX, pXPercentage, pYPercentage), AVGDeg(U0V0_GY, U1V0_GY, U0V1_GY, U1V1_GY, pXPercentage, pYPercentage), AVGDeg(U0V0_BZ, U1V0_BZ, U0V1_BZ, U1V1_BZ, pXPercentage, pYPercentage));
            //GXYZ
            U0V0.GetPatternXYZ(767, out U0V0_RX, out U0V0_GY, out U0V0_BZ);
            U1V0.GetPatternXYZ(767, out U1V0_RX, out U1V0_GY, out U1V0_BZ);
            U0V1.GetPatternXYZ(767, out U0V1_RX, out U0V1_GY, out U0V1_BZ);
            U1V1.GetPatternXYZ(767, out U1V1_RX, out U1V1_GY, out U1V1_BZ);
            node.setPatternXYZ(767, AVGDeg(U0V0_RX, U1V0_RX, U0V1_RX, U1V1_RX, pXPercentage, pYPercentage), AVGDeg(U0V0_GY, U1V0_GY, U0V1_GY, U1V1_GY, pXPercentage, pYPercentage), AVGDeg(U0V0_BZ, U1V0_BZ, U0V1_BZ, U1V1_BZ, pXPercentage, pYPercentage));
            //White
            U0V0.GetPatternXYZ(1023, out U0V0_RX, out U0V0_GY, out U0V0_BZ);
            U1V0.GetPatternXYZ(1023, out U1V0_RX, out U1V0_GY, out U1V0_BZ);
            U0V1.GetPatternXYZ(1023, out U0V1_RX, out U0V1_GY, out U0V1_BZ);
            U1V1.GetPatternXYZ(1023, out U1V1_RX, out U1V1_GY, out U1V1_BZ);
            node.setPatternXYZ(1023, AVGDeg(U0V0_RX, U1V0_RX, U0V1_RX, U1V1_RX, pXPercentage, pYPercentage), AVGDeg(U0V0_GY, U1V0_GY, U0V1_GY, U1V1_GY, pXPercentage, pYPercentage), AVGDeg(U0V0_BZ, U1V0_BZ, U0V1_BZ, U1V1_BZ, pXPercentage, pYPercentage));
            //Gray
            for (int i = 0; i < 256; i++)
            {
                U0V0.GetPatternXYZ(i, out U0V0_RX, out U0V0_GY, out U0V0_BZ);
                U1V0.GetPatternXYZ(i, out U1V0_RX, out U1V0_GY, out U1V0_BZ);
                U0V1.GetPatternXYZ(i, out U0V1_RX, out U0V1_GY, out U0V1_BZ);
                U1V1.GetPatternXYZ(i, out U1V1_RX, out U1V1_GY, out U1V1_BZ);
                node.setPatternXYZ(i, AVGDeg(U0V0_RX, U1V0_RX, U0V1_RX, U1V1_RX, pXPercentage, pYPercentage), AVGDeg(U0V0_GY, U1V0_GY, U0V1_GY, U1V1_GY, pXPercentage, pYPercentage), AVGDeg(U0V0_BZ, U1V0_BZ, U0V1_BZ, U1V1_BZ, pXPercentage, pYPercentage));
            }

            return node;
        }

        /// <summary>
        /// 透過插補將區域轉成Disrict
        /// </summary>
        /// <param name="pFullDisplay"></param>
        public void ToFullDisplay(ref FullDisplay pFullDisplay)
        {
            pFullDisplay.MonitorResolution = this.MonitorResolution;
            if (m_CompactDisplayType == CompactDisplayType._5x5)
            {
                ToFullDisplay5x5(ref pFullDisplay);
            }
            else if (m_CompactDisplayType == CompactDisplayType._3x3)
            {
                ToFullDisplay3x3(ref pFullDisplay);
            }
        }

        /// <summary>
        /// 透過插補將5*5 Area轉成Disrict
        /// </summary>
        /// <param name="pFullDisplay"></param>
        private void ToFullDisplay5x5(ref FullDisplay pFullDisplay)
        {
            int X = pFullDisplay.hNodeQty;
            int Y = pFullDisplay.vNodeQty;
            int startX, endX, startY, endY;
            //設置Disrict所有點為無效
            for (int i = 0; i < X; i++)
            {
                for (int j = 0; j < Y; j++)
                {
                    pFullDisplay.Valid[i, j] = false;
                }
            }
            //將5*5 Area部分點轉為Disrict對應的點
            for (int h = 0; h < hAreaQty; h++)
            {
                for (int v = 0; v < vAreaQty; v++)
                {
                    int TempX = AreaPosition[h, v].X;
                    int TempY = AreaPosition[h, v].Y;
                    pFullDisplay.Disrict[TempX, TempY] = Area[h, v];
                    pFullDisplay.Valid[TempX, TempY] = true;
                }
            }
            //插補至Disrict
            for (int v = 0; v < vAreaQty - 1; v++)
            {
                for (int h = 0; h < hAreaQty - 1; h++)
                {
                    startX = AreaPosition[h, v].X;
                    endX = AreaPosition[h + 1, v].X;
                    startY = AreaPosition[h, v].Y;
                    endY = AreaPosition[h, v + 1].Y;

                    for (int y = startY; y <= endY; y++)
                    {
                        for (int x = startX; x <= endX; x++)
                        {
                            // With the default 5x5 positions, cell h=0, v=0 spans x 6–18 and y
                            // 3–10. At x=9, XPer = 3/12 = 0.25; at y=10, YPer = 7/7 = 1, so the
                            // result blends only the lower pair.
                            double XPer = (double)(x - startX) / (double)(endX - startX);
                            double YPer = (double)(y - startY) / (double)(endY - startY);
                            pFullDisplay.Disrict[x, y] = LinearArea(h, h + 1, v, v + 1, XPer, YPer);
                            // Writes one console line for each interpolated cell.
                            Console.WriteLine("[x,y] = [" + x + "," + y + "]");
                        }
                    }
                }
            }
            //填滿陣列
            startX = AreaPosition[0, 0].X;
            // The fixed index 4 requires at least five areas in each direction. X comes from the
            // last column; the row index does not matter because X depends only on the column.
            endX = AreaPosition[4, 4].X;
            startY = AreaPosition[0, 0].Y;
            endY = 0;

            for (int y = startY - 1; y >= endY; y--)
            {
                for (int x = startX; x <= endX; x++)
                {
                    pFullDisplay.Disrict[x, y] = CopyNode(pFullDisplay.Disrict[x, startY]);
                }
            }

            // Bottom margin: rows below the last area row, up to vNodeQty − 1, copy that last row.
            startX = AreaPosition[0, 4].X;
            endX = AreaPosition[4, 4].X;
            startY = AreaPosition[0, 4].Y;
            endY = Y;

            for (int y = startY + 1; y < endY; y++)
            {
                for (int x = startX; x <= endX; x++)
                {
                    pFullDisplay.Disrict[x, y] = CopyNode(pFullDisplay.Disrict[x, startY]);
                }
            }

            // Left margin covers every row 0 to Y − 1. The top and bottom fills ran first, so
            // column startX already holds values in the margin rows, and the corners get filled
            // too.
            startX = AreaPosition[0, 0].X;
            endX = 0;
            startY = 0;
            endY = Y;

            for (int y = startY; y < endY; y++)
            {
                for (int x = startX - 1; x >= endX; x--)
                {
                    pFullDisplay.Disrict[x, y] = CopyNode(pFullDisplay.Disrict[startX, y]);
                }
            }

            // Right margin: columns after the last area column, up to hNodeQty − 1, copy that
            // column across every row.
            startX = AreaPosition[4, 0].X;
            endX = X;
            startY = 0;
            endY = Y;

            for (int y = startY; y < endY; y++)
            {
                for (int x = startX + 1; x < endX; x++)
                {
                    pFullDisplay.Disrict[x, y] = CopyNode(pFullDisplay.Disrict[startX, y]);
                }
            }
        }

        /// <summary>
        /// 透過插補將3*3 Area轉成Disrict
        /// </summary>
        /// <param name="pDisplay"></param>
        private void ToFullDisplay3x3(ref FullDisplay pDisplay)
        {
            int X = pDisplay.hNodeQty;
            int Y = pDisplay.vNodeQty;
            int startX, endX, startY, endY;
            //設置X*Y Disrict所有點為無效
            for (int i = 0; i < X; i++)
            {
                for (int j = 0; j < Y; j++)
                {
                    pDisplay.Valid[i, j] = false;
                }
            }
            //將Area部分點轉為對應的點
            for (int h = 0; h < hAreaQty; h++)
            {
                for (int v = 0; v < vAreaQty; v++)
                {
                    int TempX = AreaPosition[h, v].X;
                    int TempY = AreaPosition[h, v].Y;
                    pDisplay.Disrict[TempX, TempY] = Area[h, v];
                    pDisplay.Valid[TempX, TempY] = true;
                }
            }
            //插補
            for (int v = 0; v < vAreaQty - 1; v++)
            {
                for (int h = 0; h < hAreaQty - 1; h++)
                {
                    startX = AreaPosition[h, v].X;
                    endX = AreaPosition[h + 1, v].X;
                    startY = AreaPosition[h, v].Y;
                    endY = AreaPosition[h, v + 1].Y;

                    for (int y = startY; y <= endY; y++)
                    {
                        for (int x = startX; x <= endX; x++)
                        {
                            double XPer = (double)(x - startX) / (double)(endX - startX);
                            double YPer = (double)(y - startY) / (double)(endY - startY);
                            pDisplay.Disrict[x, y] = LinearArea(h, h + 1, v, v + 1, XPer, YPer);
                            Console.WriteLine("[x,y] = [" + x + "," + y + "]");
                        }
                    }
                }
            }
            //填滿陣列
            startX = AreaPosition[0, 0].X;
            endX = AreaPosition[hAreaQty - 1, vAreaQty - 1].X;
            startY = AreaPosition[0, 0].Y;
            endY = 0;

            for (int y = startY - 1; y >= endY; y--)
            {
                for (int x = startX; x <= endX; x++)
                {
                    pDisplay.Disrict[x, y] = CopyNode(pDisplay.Disrict[x, startY]);
                }
            }

            // Bottom margin: rows below the last area row copy that row.
            startX = AreaPosition[0, vAreaQty - 1].X;
            endX = AreaPosition[hAreaQty - 1, vAreaQty - 1].X;
            startY = AreaPosition[0, vAreaQty - 1].Y;
            endY = Y;

            for (int y = startY + 1; y < endY; y++)
            {
                for (int x = startX; x <= endX; x++)
                {
                    pDisplay.Disrict[x, y] = CopyNode(pDisplay.Disrict[x, startY]);
                }
            }

            // Left margin across all rows, including the margin rows filled just above, so the
            // corners are covered.
            startX = AreaPosition[0, 0].X;
            endX = 0;
            startY = 0;
            endY = Y;

            for (int y = startY; y < endY; y++)
            {
                for (int x = startX - 1; x >= endX; x--)
                {
                    pDisplay.Disrict[x, y] = CopyNode(pDisplay.Disrict[startX, y]);
                }
            }

            // Right margin: columns after the last area column copy that column across every row.
            startX = AreaPosition[hAreaQty - 1, 0].X;
            endX = X;
            startY = 0;
            endY = Y;

            for (int y = startY; y < endY; y++)
            {
                for (int x = startX + 1; x < endX; x++)
                {
                    pDisplay.Disrict[x, y] = CopyNode(pDisplay.Disrict[startX, y]);
                }
            }

        }

    }
}
