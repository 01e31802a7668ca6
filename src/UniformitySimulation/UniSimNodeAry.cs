/*
 * Turns a coarse grid of sampled colors into a full 1920×1080 image. ReadUniNodeFile fills a 61×35
 * grid of nodes from a text file, with RGB bytes per layer. SetupSimLayer then fills every pixel
 * of SimulateLayer by bilinear interpolation between four surrounding grid nodes, which are either
 * adjacent nodes or every second node depending on UFDistance, and renders layer 0 through
 * GetBitMap. The grid and pixel arrays are shared fields, so the file must be read before
 * SetupSimLayer runs.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Drawing; 
using System.Drawing.Imaging;  

namespace UniformitySimulation
{
    public class UniSimNodeAry
    {
        private int m_HNodeQty = 61;
        private int m_VNodeQty = 35;
        private int m_HRes = 1920;
        private int m_VRes = 1080;
        /// <summary>
        /// Pixels between adjacent grid nodes: 60 intervals of 32 span the 1920 columns, and 34
        /// intervals give 1088 rows, which covers the 1080.
        /// </summary>
        private int m_NodeInterval = 32;

        private UFSimNode[,] m_NodeAry  = new UFSimNode[61,35];        // node matrix, 61 * 35 nodes
        /// <summary>
        /// Per-pixel nodes indexed [x, y], which stay null until SetupSimLayer fills them.
        /// </summary>
        public UFSimNode[,]  SimulateLayer = new UFSimNode[1920,1080];


        public enum UFDistance  
        {
            _64,
            _128
        }    


        /// <summary>
        /// color is indexed [layer, channel]. Five layers are allocated, but only layers 0 to 3 are
        /// cleared and interpolated.
        /// </summary>
        public class UFSimNode
        {
            public byte [ , ] color = new byte [5,3]; //  red 0 , green 1 , blue 2

            public UFSimNode()
            {
            }

            public void clear()
            {
                for (int i = 0  ; i < 4 ; i++)
                {
                   for (int j = 0 ; j < 3 ; j++)
                   {
                       color[i , j] = 0;  
                   }
                }
            }
        }
         

        /// <summary>
        /// Every grid node exists before any file is read, so cells the file never reaches stay
        /// zero.
        /// </summary>
        public UniSimNodeAry()
        {
            for (int i = 0 ; i < m_HNodeQty ; i++)
            {
                for (int j = 0 ; j < m_VNodeQty ; j++)
                {
                    m_NodeAry[i , j] = new UFSimNode();
                    m_NodeAry[i , j].clear();
                }
            }
        }

        /// <summary>
        /// Expects a // header naming RED, GREEN or BLUE and ending in a layer digit, followed by
        /// rows of integers separated by commas or tabs. For example, '// green 1' selects layer 1,
        /// channel 1, and the next data line fills row 0 across columns 0 to 60.
        /// </summary>
        public void ReadUniNodeFile ( string pFile )
        {
            StreamReader objReader = new StreamReader(pFile);
            string line = ""; 
            int layer = 0; 
            int color = 0; 
            int row = 0; 
            // The ',\t' alternative is tried first, so a comma followed by a tab counts as one
            // separator instead of producing an empty field.
            Regex regex = new Regex(@",\t|,|\t");
            using (objReader)
            while ((line = objReader.ReadLine()) != null)
            {
                if (line.StartsWith("//"))
                {   
                    // This check runs before the line is uppercased, so the match is
                    // case-sensitive, and it stops reading the whole file.
                    if (line.Contains("F8") || line.Contains("F9") || line.Contains("shift")) break;
                    line = line.ToUpper();
                    if (line.Contains("RED") || line.Contains("GREEN" ) || line.Contains("BLUE") ) 
                    {
                       line = line.Trim();
                       // The trimmed header must end in a digit, or int.Parse throws, and a digit
                       // above 4 exceeds the color array's layer range.
                       layer = int.Parse ( line [line.Length-1].ToString() ); 
                    if (line.Contains("RED") ) color = 0; 
                        else if (line.Contains("GREEN" ) ) color = 1; 
                        else if (line.Contains("BLUE") ) color = 2;
                       // A new header restarts row counting, so each block fills from the grid's
                       // top row.
                       row = 0; 
                    }
                    // Every comment line, header or not, is skipped here.
                    continue;
                }

                if  (line.StartsWith("{") || line.StartsWith("}")) continue;

                string[] tmpStringAry = regex.Split(line);

                // Lines with three or fewer fields are skipped, which also passes over blank lines.
                if  ( tmpStringAry.Length > 3 )
                 { 
                     for ( int i = 0 ; i < tmpStringAry.Length ; i++ ) 
                     {

                          // Columns past 60 and rows past 34 are dropped instead of indexing
                          // outside the grid. Every field must parse as an integer, or int.Parse
                          // throws.
                          if ( i >= m_HNodeQty || row >= m_VNodeQty ) continue ; 

                              m_NodeAry[i,row].color[layer, color] = (byte) int.Parse( tmpStringAry[i] ) ; 
                          
                     }  
                     row++;
                 }
            }
        }

        /// <summary>
        /// Creates a node for each of the 2,073,600 pixels and interpolates four layers for each
        /// one, which means about 8.3 million GetPixelRGB calls.
        /// </summary>
        public void SetupSimLayer( UFDistance pUFDistance , out Bitmap bmp)
        {
            for  (int y = 0 ; y < m_VRes ; y++) 
            { 
                for  (int x = 0 ; x < m_HRes ; x++)
                {

                    SimulateLayer[x, y] = new UFSimNode();


                    for (int layer = 0; layer < 4; layer++)

                    {

                        GetPixelRGB(pUFDistance, x, y, layer, out SimulateLayer[x, y].color[layer, 0],

                              out SimulateLayer[x, y].color[layer, 1], out SimulateLayer[x, y].color[layer, 2]);

                      }
                 }
           }
           // Only layer 0 is rendered, and the bitmap is also written as a BMP file to tmpBmp.bmp
           // in the working directory, replacing any earlier file.
           GetBitMap(0 , out  bmp);
           bmp.Save("tmpBmp.bmp", ImageFormat.Bmp);
        }

        /// <summary>
        /// Finds the grid cell that holds the pixel, with its corners one node apart. For example,
        /// pixel (100, 70) gives LT (3, 2), RT (4, 2), LB (3, 3) and RB (4, 3).
        /// </summary>
        private void GetRefNodes(int pH, int pV, out Point pLT, out Point pRT, out Point pLB, out Point pRB)
        {
            pLT = new Point(0, 0);
            pRT = new Point(0, 0);
            pRB = new Point(0, 0);
            pLB = new Point(0, 0);
            pLT.X = pH / m_NodeInterval;
            pLT.Y = pV / m_NodeInterval;
            pRT.X = pLT.X + 1;
            pRT.Y = pLT.Y;
            pLB.X = pLT.X;
            pLB.Y = pLT.Y + 1;
            pRB.X = pRT.X;
            pRB.Y = pLB.Y;

            // Column 60 and row 34 are the last grid lines, so neighbours beyond them get -1, and
            // GetPixelRGB then substitutes a zero node for them.
            if (pLT.X == 60)
            {
                pRT.X = -1; pRB.X = -1;
            }
            if (pLT.Y == 34)
            {
                pLB.Y = -1; pRB.Y = -1;
            }

        }

        /// <summary>
        /// Works like GetRefNodes but with corners two nodes apart, snapped to even grid indices.
        /// </summary>
        private void GetRefNodesDivideBy128(int pH, int pV, out Point pLT, out Point pRT, out Point pLB, out Point pRB)
        {
            pLT = new Point(0, 0);
            pRT = new Point(0, 0);
            pRB = new Point(0, 0);
            pLB = new Point(0, 0);
            pLT.X = pH / m_NodeInterval;
            pLT.Y = pV / m_NodeInterval;
            pRT.X = pLT.X + 2;
            pRT.Y = pLT.Y;
            pLB.X = pLT.X;
            pLB.Y = pLT.Y + 2;
            pRB.X = pRT.X;
            pRB.Y = pLB.Y;

            if (pLT.X == 60)
            {
                pRT.X = -1; pRB.X = -1;
            }
            if (pLT.Y == 34)
            {
                pLB.Y = -1; pRB.Y = -1;
            }

            // An odd top-left index is rounded down to even. For example, pixel (100, 70) first
            // gives (3, 2), which snaps to LT (2, 2), RT (4, 2), LB (2, 4) and RB (4, 4).
            if (pLT.X % 2 == 1)
            {
                pLT.X--;
                pRT.X = pLT.X + 2;
                pLB.X = pLT.X;
                pRB.X = pRT.X;

                if (pLT.Y % 2 == 1)
                {
                    pLT.Y--;
                    pRT.Y = pLT.Y;
                    pLB.Y = pLT.Y + 2;
                    pRB.Y = pLB.Y;
                }
            }
            else if (pLT.Y % 2 == 1)
            {
                pLT.Y--;
                pRT.Y = pLT.Y;
                pLB.Y = pLT.Y + 2;
                pRB.Y = pLB.Y;
                if (pLT.X % 2 == 1)
                {
                    pLT.X--;
                    pRT.X = pLT.X + 2;
                    pLB.X = pLT.X;
                    pRB.X = pRT.X;
                }
            }

        }
 
        /// <summary>
        /// Bilinear weights: pHP and pVP are fractions in [0, 1). For example, 0.25 and 0.5 with LT
        /// = LB = 100 and RT = RB = 200 give 37.5 + 25 + 37.5 + 25 = 125.
        /// </summary>
        private int GetRGB  (double  pHP ,double pVP , int pLT_Lv, int pRT_Lv,  int    pLB_Lv ,    int pRB_Lv  )
        {
            return  (int) ( (1 - pHP)*(1 - pVP)* pLT_Lv + pHP*(1-pVP)*pRT_Lv + (1-pHP)*pVP*pLB_Lv +pHP*pVP*pRB_Lv);
        }

        private void GetPixelRGB(UFDistance pDistance, int pH, int pV, int layer , out byte pR, out byte pG, out byte pB)
        {
            pR = pG = pB = 0 ;
            double horizontalProp = 0.00 ;
            double verticalProp = 0.00;
            Point pLT, pRT, pLB, pRB;
            if (pDistance == UFDistance._64)
            {
                GetRefNodes(pH, pV, out pLT, out pRT, out pLB, out pRB);
            }
            else
            {
                GetRefNodesDivideBy128(pH, pV, out pLT, out pRT, out pLB, out pRB);
            }

            if (pDistance == UFDistance._64)
            {
                // The offset is measured inside a 32-pixel cell: pixel 100 gives 4/32 = 0.125,
                // measured from node 3 at x = 96.
                horizontalProp = (pH % m_NodeInterval) / ((double)m_NodeInterval);
                verticalProp = (pV % m_NodeInterval) / ((double)m_NodeInterval);
            }
            else
            {
                // Snapped corners lie 64 pixels apart, so pixel 100 sits 36/64 = 0.5625 of the way
                // from node 2 (x = 64) to node 4 (x = 128).
                horizontalProp = (pH % 64) / 64.0;
                verticalProp = (pV % 64) / 64.0;
            }
            UFSimNode[] RefNodes = new UFSimNode[4];
            RefNodes[0] = m_NodeAry[pLT.X, pLT.Y];
            // A neighbour with a -1 coordinate becomes a new node with all-zero colors, so pixels
            // near the last grid line blend toward black.
            if (pRT.X >= 0 && pRT.Y >= 0)
            {
                RefNodes[1] = m_NodeAry[pRT.X, pRT.Y];
            }
            else
            {
                RefNodes[1] = new UFSimNode();
            }
            if (pLB.X >= 0 && pLB.Y >= 0)
            {
                RefNodes[2] = m_NodeAry[pLB.X, pLB.Y];
            }
            else
            {
                RefNodes[2] = new UFSimNode();
            }
            if (pRB.X >= 0 && pRB.Y >= 0)
            {
                RefNodes[3] = m_NodeAry[pRB.X, pRB.Y];
            }
            else
            {
                RefNodes[3] = new UFSimNode();
            }

            double colorR = GetRGB(horizontalProp, verticalProp, RefNodes[0].color[layer, 0], RefNodes[1].color[layer , 0], RefNodes[2].color[layer , 0], RefNodes[3].color[layer , 0]);
            double colorG = GetRGB(horizontalProp, verticalProp, RefNodes[0].color[layer , 1], RefNodes[1].color[layer , 1], RefNodes[2].color[layer , 1], RefNodes[3].color[layer , 1]);
            double colorB = GetRGB(horizontalProp, verticalProp, RefNodes[0].color[layer , 2], RefNodes[1].color[layer , 2], RefNodes[2].color[layer , 2], RefNodes[3].color[layer , 2]);

            // The weights are non-negative and sum to 1, so each value stays within 0 to 255 and
            // the byte cast does not wrap.
            pR = (byte) (int) colorR ;
            pG = (byte) (int) colorG ;
            pB = (byte) (int)colorB ;
        }

        /// <summary>
        /// Writes straight into the locked pixel buffer through a pointer, which needs unsafe code
        /// enabled for the project. SimulateLayer must already be filled.
        /// </summary>
        private unsafe void GetBitMap (int layer , out Bitmap  bmp)
        {
            int R = 0 ; int G = 0 ; int B = 0 ;

            Bitmap tmpBitmap = new Bitmap(m_HRes, m_VRes, PixelFormat.Format24bppRgb);

             BitmapData bmData = tmpBitmap.LockBits(new Rectangle(0,   0,   tmpBitmap.Width,   tmpBitmap.Height),   ImageLockMode.ReadWrite,   tmpBitmap.PixelFormat);    
             int stride =  bmData.Stride;    
             IntPtr Scan0 = bmData.Scan0;       

             // Stride includes row padding to a multiple of 4 bytes. A 1920-pixel row takes 5760
             // bytes, which is already aligned, so nOffset comes out 0 here.
             int nOffset = stride - tmpBitmap.Width * 3;   
             int CurrentLine =0; 
             byte* p = (byte*)(void*)Scan0;   
               
                       for(int y = 0 ; y < m_VRes ; y++)    
                                { 
                       for(int x = 0 ; x < m_HRes ; x++)

                       {
                           R = SimulateLayer[x, y].color[layer, 0];
                           G = SimulateLayer[x, y].color[layer, 1];
                           B = SimulateLayer[x, y].color[layer, 2];
                           // y * m_HRes * 3 + y * nOffset equals y * stride, so this is the start
                           // of the row plus 3 bytes per pixel.
                           CurrentLine = y * m_HRes * 3 + y * nOffset + x*3  ;
                        // Format24bppRgb stores each pixel in memory in the order blue, green,
                        // red.
                        p[CurrentLine] = (byte)B;
                        p[CurrentLine+1] = (byte)G ;
                        p[CurrentLine+2] = (byte)R;

 
                       }     
                   }   
                // The buffer must be unlocked before the bitmap is saved or drawn, which
                // SetupSimLayer does next.
                tmpBitmap.UnlockBits(bmData);

                bmp = tmpBitmap ;
        }
    }
}
