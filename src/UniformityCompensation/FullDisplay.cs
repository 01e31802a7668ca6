/*
 * Builds uniformity-compensation tables for a display panel from a grid of Node objects, each
 * holding a measured white-255 XYZ and per-level target gains. GenerateUCData and
 * GenerateUCData_TestPoint take the dimmest node as the target node and give it the centre node's
 * chromaticity, with either the dimmest luminance or a user value. They derive four gray-level XYZ
 * targets with a 2.2 gamma, set them on every node, then call the matching private LUT generator.
 * Each generator turns every gain into a signed difference from 255, 191, 127 or 63, picks a
 * per-table shift so the difference fits 7 bits, and writes hex text tables and several binary
 * images. One of those images goes through a row-wise difference compressor. The grid size and
 * every packing dimension depend on SCALARCONTROL.MonitorModelName, which initialize reads at
 * construction and the generators read again, so it must not change between the two.
 */
using System;
using System.IO;
using System.Drawing;
using COLORPLATFORM;

namespace UniformityCompensation
{
    /// <summary>
    /// Holds the node grid for one panel; the generators overwrite Node gains and this instance's
    /// LUT fields in place, so each run starts from whatever the nodes hold at that moment.
    /// </summary>
    public class FullDisplay
    {
        /// <summary>
        /// Set only through the MonitorResolution setter; the constructors never assign it, so it
        /// stays an empty Size until the setter runs.
        /// </summary>
        private Size
            m_MonitorResolution;

        public Size MonitorResolution
        {
            get
            {
                return m_MonitorResolution;
            }
            // Assigning a resolution rebuilds the grid through initialize, so every Node and Valid
            // flag is replaced by fresh ones and earlier measurements held by this instance are
            // dropped.
            set
            {
                m_MonitorResolution = value;
                initialize(m_MonitorResolution);
            }
        }
        /// <summary>
        /// Indexed [horizontal node, vertical node]; initialize fills every cell with a new Node,
        /// so no cell is null after construction.
        /// </summary>
        public Node[,] Disrict;
        /// <summary>
        /// Always equal to Disrict.GetLength(0) and GetLength(1); every loop in this class uses
        /// them as the node grid bounds.
        /// </summary>
        public int hNodeQty, vNodeQty;
        /// <summary>
        /// All false after initialize; only the test-point generator reads it, and a true cell
        /// forces that node's gains to the level reference minus 63.
        /// </summary>
        public bool[,] Valid;

        /// <summary>
        /// Laid out as [level, h, v, color]; each generator reallocates it, and it receives raw
        /// gains only when pUpdate is true, otherwise it stays all zero.
        /// </summary>
        private double[,,,] m_255RGBLut;
        /// <summary>
        /// Laid out as [level, color]; holds the shift 0..6 chosen for each of the twelve tables in
        /// the last generator run.
        /// </summary>
        private int[,] m_lutShift;
        /// <summary>
        /// Receives the padded image that was last written to UniBin.bin.
        /// </summary>
        private byte[] m_UF_LutHexData;
        /// <summary>
        /// A 65 by 41 grid has 2665 cells; the compressor emits 41 bytes per row, and 41 rows give
        /// the 1681 bytes in MAX_COMPRESS_NODES_PA329.
        /// </summary>
        public readonly int MAX_NODES_Hor_PA329 = 65;
        public readonly int MAX_NODES_Ver_PA329 = 41;
        public readonly int MAX_COMPRESS_NODES_PA329 = 1681;//41*41
        /// <summary>
        /// An 81 by 41 grid has 3321 cells; the compressor emits 51 bytes per row, and 41 rows give
        /// 2091.
        /// </summary>
        public readonly int MAX_NODES_PA27A = 3321;//81*41
        public readonly int MAX_NODES_Hor_PA27A = 81;
        public readonly int MAX_NODES_Ver_PA27A = 41;
        public readonly int MAX_COMPRESS_NODES_PA27A = 2091;//51*41
        public readonly int MAX_COMPRESS_NODES_Hor_PA27A = 51;
        /// <summary>
        /// An empty string makes every generator write into the application base directory; any
        /// other value is joined with "/" and the file name.
        /// </summary>
        public string WorkingDirectory = "";
        /// <summary>
        /// Derives the node counts from the panel resolution and the current monitor model.
        /// </summary>
        public FullDisplay(Size PanelResolution)
        {
            initialize(PanelResolution);
        }

        /// <summary>
        /// Uses the given counts directly, skipping the resolution formula and the model override.
        /// </summary>
        public FullDisplay(int pHorActNodeQty, int pVerActNodeQty)
        {
            initialize(pHorActNodeQty, pVerActNodeQty);
        }

        /// <summary>
        /// Example: 3840 by 2160 gives ceil(60)+1 = 61 and ceil(33.75)+1 = 35; a listed model then
        /// replaces both counts, and the default branch keeps the computed ones.
        /// </summary>
        private void initialize(Size PanelResolution)
        {
            int H = PanelResolution.Width;
            int V = PanelResolution.Height;
            int i = (int)Math.Ceiling(H / 64.0) + 1;
            int j = (int)Math.Ceiling(V / 64.0) + 1;

            // The model must already be set here; otherwise the resolution-based counts are used.
            switch (SCALARCONTROL.MonitorModelName)
            {
                case SCALARCONTROL.SupportMonitorModel.PA329_2K:
                    i = 31; j = 20;
                    break;

                case SCALARCONTROL.SupportMonitorModel.ULLUR14A_2K13:
                    i = 41; j = 24;
                    break;
                case SCALARCONTROL.SupportMonitorModel.PA32A_2K12:
                    i = 55; j = 24;
                    break;
                case SCALARCONTROL.SupportMonitorModel.PA32UT50:
                    i = 61;
                    j = 35;
                    break;
                case SCALARCONTROL.SupportMonitorModel._5_SET_:
                case SCALARCONTROL.SupportMonitorModel.MINERVA:
                case SCALARCONTROL.SupportMonitorModel.MERCURY:
                case SCALARCONTROL.SupportMonitorModel.PA32S_5120:
                    i = 62; j = 35;
                    break;
                default://PA32UH
                    break;

            }
            initialize(i, j);
        }

        /// <summary>
        /// Allocates both arrays at the given size, which drops any earlier grid and Valid flags.
        /// </summary>
        private void initialize(int pHorActNodeQty, int pVerActNodeQty)
        {
            hNodeQty = pHorActNodeQty;
            vNodeQty = pVerActNodeQty;
            Disrict = new Node[pHorActNodeQty, pVerActNodeQty];
            Valid = new bool[pHorActNodeQty, pVerActNodeQty];

            // Despite their names, vc runs over the first (horizontal) dimension and hc over the
            // second, matching how Disrict is indexed.
            for (int vc = 0; vc < pHorActNodeQty; vc++)
                for (int hc = 0; hc < pVerActNodeQty; hc++)
                    Disrict[vc, hc] = new Node();
        }

        /// <summary>
        /// Starts from the centre node, e.g. [30,17] for a 61 by 35 grid, then scans all nodes and
        /// keeps the one with the lowest white-255 Y; the strict comparison keeps the earlier node
        /// on ties.
        /// </summary>
        public void SearchTargetNode(out Node pTargetNode)
        {
            pTargetNode = Disrict[(int)(hNodeQty / 2.0), (int)(vNodeQty / 2.0)];

            for (int vc = 0; vc < vNodeQty; vc++)
            {
                for (int hc = 0; hc < hNodeQty; hc++)
                {
                    if (pTargetNode.m_W255Pat.Y > Disrict[hc, vc].m_W255Pat.Y)
                        pTargetNode = Disrict[hc, vc];
                }
            }
        }

        #region LUT Generate Tool, must Compile in Release mode
        /// <summary>
        /// Shared by the 7-bit and 8-bit encoders, which both write the low byte of a signed int.
        /// </summary>
        private delegate void UFTableFormat_2sComplement_7bitDelegate(int input, out byte output);

        /// <summary>
        /// Turns node gains into per-table shifts and quantized differences, then writes Uni.txt,
        /// UniTmp.txt, UniBin.bin, UniReduceBin.bin, UniCBin.bin and UniCGainBin.bin to folderPath;
        /// pLinear rebuilds levels 1 to 3 from level 0, and pUpdate keeps a raw copy in
        /// m_255RGBLut.
        /// </summary>
        private void GenerateUCLayerLut_TVtool4k2k_2(bool pLinear = false, bool pUpdate = false)
        {
            // The 7-bit encoder keeps the low byte of the two's complement value and clears bit 7,
            // so -40 gives 0xD8 and then 0x58, and 40 gives 0x28; the 8-bit encoder keeps the
            // whole low byte, so -40 gives 0xD8.
            UFTableFormat_2sComplement_7bitDelegate UF2S7BNonSignDelegate = delegate(int input, out byte output)
            { output = (byte)input; output = (byte)(output & 0x7F); };
            UFTableFormat_2sComplement_7bitDelegate UF2S8BNonSignDelegate = delegate(int input, out byte output)
            { output = (byte)input; output = (byte)(output & (0xFF)); };
            // Compression dimensions default to the 65 by 41 layout; only ULLUR14A_2K13 switches
            // to 81 by 41 below.
            int Compress_NodeX = 0, Compress_NodeY = 0, CompressNodeQty = MAX_COMPRESS_NODES_PA329;

            string folderPath = System.AppDomain.CurrentDomain.BaseDirectory;
          if (WorkingDirectory != "")
            {
                folderPath = WorkingDirectory;
            }
            m_255RGBLut = new double[4, hNodeQty, vNodeQty, 3];
            m_lutShift = new int[4, 3];
            double[,,,] RRGGBBGainTable = new double[4, hNodeQty, vNodeQty, 3];
            int hexIndex = MAX_NODES_Hor_PA329 * MAX_NODES_Ver_PA329; //local hex index

            if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.ULLUR14A_2K13)
            {
                Compress_NodeX = MAX_NODES_Hor_PA27A;
                Compress_NodeY = MAX_NODES_Ver_PA27A;
                CompressNodeQty = MAX_COMPRESS_NODES_PA27A;
            }
            else
            {
                Compress_NodeX = MAX_NODES_Hor_PA329;
                Compress_NodeY = MAX_NODES_Ver_PA329;
                CompressNodeQty = MAX_COMPRESS_NODES_PA329;
            }
            // Cell count of the padded grid, e.g. 65*41 = 2665; it sizes the uncompressed buffer
            // handed to the compressor.
            hexIndex = Compress_NodeX * Compress_NodeY;

            // Each padded cell takes five level bytes for each of three colors, plus 6 shift bytes
            // and 2 checksum bytes; 65 by 41 gives 2665*15+8 = 39983.
            byte[] UcRawTable_AA_all = new byte[Compress_NodeY * Compress_NodeX * 5 * 3 + 2 + 6];//pack-bit
            // Each node takes four levels for each of three colors, plus an 8-byte header, its
            // 2-byte sum and a 2-byte tail sum.
            byte[] UcRawTable_AA_2 = new byte[vNodeQty * hNodeQty * 4 * 3 + 2 + 8 + 2];//pack-bit
            // Final padded image of 40960 bytes, or 65536 bytes for ULLUR14A_2K13; 39983 and
            // 81*41*15+8 = 49823 both fit, and the gap is filled with 0xFF.
            byte[] UcRawTableB1_0005 = new byte[0x1000 * 10];
            if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.ULLUR14A_2K13)
                UcRawTableB1_0005 = new byte[0x1000 * 16];
            else
                UcRawTableB1_0005 = new byte[0x1000 * 10];
            double RccTable_255 = 255.9375;
            double[] Max = new double[3];
            int[,] Lut = new int[4, 3];
            System.IO.StreamWriter UcTab, UcTabTest;
            int j, i, n;//pipe
            byte temp = 0;
            byte[,] UcRawTable_PA329_ColorPanel_SinglePipe_Compress;
            // Overwrites levels 1 to 3 of every node with the level-0 gain scaled and truncated;
            // e.g. 240 gives 179, 119 and 59.
            if (pLinear)
            {
                double factor = 191 / 255.0;
                for (int color = 0; color < 3; color++)
                {
                    for (int gnum = 1; gnum < 4; gnum++)
                    {
                        if (gnum == 0) factor = 1.0;
                        else if (gnum == 1) factor = 191 / 255.0;
                        else if (gnum == 2) factor = 127 / 255.0;
                        else if (gnum == 3) factor = 63 / 255.0;
                        for (n = 0; n < vNodeQty; n++)
                            for (int m = 0; m < hNodeQty; m++)
                                Disrict[m, n].CT_TarCoor[gnum].CT_Gain[color] = (int)(Disrict[m, n].CT_TarCoor[0].CT_Gain[color] * factor);//*2, if external mode
                    }
                }
            }
            // First pass: converts every gain into a difference from its level reference and picks
            // one shift per level and color.
            for (int color = 0; color < 3; color++)//RGB 3 colors
            {
                for (int gnum = 0; gnum < 4; gnum++) //255,191,127,63
                {
                    // Only Max[color] is read for the current table, so clearing all three per
                    // table is enough.
                    Max[0] = Max[1] = Max[2] = 0.0;
                    if (gnum == 0) RccTable_255 = 255;
                    else if (gnum == 1) RccTable_255 = 191;
                    else if (gnum == 2) RccTable_255 = 127;
                    else if (gnum == 3) RccTable_255 = 63;
                    for (n = 0; n < vNodeQty; n++)//33 = vertical nodes
                    {
                        for (int m = 0; m < hNodeQty; m++)//65 = horizontal nodes
                        {
                            RRGGBBGainTable[gnum, m, n, color] = Disrict[m, n].CT_TarCoor[gnum].CT_Gain[color];//measure data
                            if (pUpdate)//for tvtools' extrnal mode api.
                                m_255RGBLut[gnum, m, n, color] = Disrict[m, n].CT_TarCoor[gnum].CT_Gain[color];
                            // Only in the last node row at level 3, a gain above 255 is capped
                            // before subtracting 63, so the difference there is at most 192.
                            if (n == (vNodeQty - 1) && gnum == 3 && RRGGBBGainTable[gnum, m, n, color] > 255)
                                RRGGBBGainTable[gnum, m, n, color] = 255.0;//sometimes too large
                            RRGGBBGainTable[gnum, m, n, color] -= RccTable_255;//calculate each table's difference
                            // Keeps the signed value with the largest magnitude; e.g. differences
                            // -10 and 7 leave -10, and an equal magnitude keeps the first one
                            // seen.
                            if (Math.Abs(RRGGBBGainTable[gnum, m, n, color]) > Math.Abs(Max[color]))//find max difference in each table
                                Max[color] = RRGGBBGainTable[gnum, m, n, color];
                        }

                    }
                    // For shift s the range is -4·2^s to 3.9375·2^s, so after multiplying by
                    // 16/2^s every difference lies in -64..63; e.g. Max -10 falls to s = 2, and
                    // -10*16/4 = -40. A difference beyond -256..252 matches no branch and the
                    // entry keeps its initial 0.
                    if (Max[color] >= -4.0 && Max[color] <= 3.9375)
                        Lut[gnum, color] = 0;
                    else if (Max[color] >= -8.0000 && Max[color] <= 7.875)
                        Lut[gnum, color] = 1;
                    else if (Max[color] >= -16.0 && Max[color] <= 15.750)
                        Lut[gnum, color] = 2;
                    else if (Max[color] >= -32.0 && Max[color] <= 31.500)
                        Lut[gnum, color] = 3;
                    else if (Max[color] >= -64.0 && Max[color] <= 63.0)
                        Lut[gnum, color] = 4;
                    else if (Max[color] >= -128.0 && Max[color] <= 126.0)
                        Lut[gnum, color] = 5;
                    else if (Max[color] >= -256.0 && Max[color] <= 252.0)
                        Lut[gnum, color] = 6;
                    // Saved per table so the shifts remain readable after the method returns.
                    m_lutShift[gnum, color] = Lut[gnum, color];//save shift
                }
            }
            #region Create txt file
            // Both text files are created in folderPath and replace any existing files of the same
            // name.
            UcTab = new StreamWriter(folderPath + "/Uni.txt");
            UcTabTest = new StreamWriter(folderPath + "/UniTmp.txt");
            string UcRawtable = "UniBin.bin", UcRawtableB1 = "UniCBin.bin", UcCGaintable = "UniCGainBin.bin", UcRawtable_PA329_Reduce = "UniReduceBin.bin";
            #endregion

            // Each shift is a single digit 0..6, so "0x" followed by two shifts reads as the same
            // byte that is packed below; e.g. shifts 2 and 4 print as 0x24.
            UcTab.WriteLine("// LayerGain");
            UcTab.WriteLine("{");
            for (int hc = 0; hc < 3; hc++)
            {
                UcTab.Write("0x");
                UcTab.Write(Lut[2, hc].ToString());
                UcTab.Write(Lut[3, hc].ToString()); //write for 255 125 
                UcTab.Write(",\t");
                UcTab.Write("0x");
                UcTab.Write(Lut[0, hc].ToString());
                UcTab.Write(Lut[1, hc].ToString());//write for 63 0
                if (hc != 2)//write for 127 191 
                {
                    UcTab.Write(",\t");
                }
                else
                {
                    UcTab.WriteLine();
                }
            }
            UcTab.WriteLine("}");
            UcTab.WriteLine();
            // i is the number of rows and j the number of columns written per table; these two
            // models use the padded grid, others the node grid.
            if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.ULLUR14A_2K13
                || SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.PA32UT50)
            {
                i = Compress_NodeY;
                j = Compress_NodeX;
            }
            else
            {
                i = vNodeQty;
                j = hNodeQty;
            }
            for (int color = 0; color < 3; color++)//RGB
            {
                // Five tables per color; level 4 never passes the gnum < 4 test, so it is written
                // as an all-zero padding table.
                for (int gnum = 0; gnum <= 4; gnum++)//NSC1-NSC4
                {
                    // The header joins the _ColorType name for color+1 with the level digit.
                    UcTab.WriteLine("// Table " + (_ColorType)(color + 1) + gnum + " ");
                    UcTab.WriteLine("{");
                    UcTabTest.WriteLine("// Table " + (_ColorType)(color + 1) + gnum + " ");
                    UcTabTest.WriteLine("{");
                    temp = 0;
                    for (n = 0; n < i; n++)
                    {
                        for (int m = 0; m < j; m++)
                        {
                            temp = 0;
                            double real_Table_byte_value = 0;
                            if (m < hNodeQty && n < vNodeQty && gnum < 4)
                            {
                                // Quantizes in place, e.g. difference -10 with shift 2 becomes -40
                                // and 3.5 with shift 0 becomes 56; the binary sections below read
                                // these quantized values, so this loop must run first and touches
                                // each node once per table.
                                RRGGBBGainTable[gnum, m, n, color] = Math.Round(RRGGBBGainTable[gnum, m, n, color] * 16 / Math.Pow(2, Lut[gnum, color]), 0); //So Lut as 7-bit to compress data
                                // These models store the full low byte; all others use the 7-bit
                                // form.
                                if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel._5_SET_ ||
                                    SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.MINERVA ||
                                    SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.MERCURY ||
                                    SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.PA32S_5120 ||
                                    SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.VENUS)
                                    UF2S8BNonSignDelegate((int)RRGGBBGainTable[gnum, m, n, color], out temp);
                                else
                                    UF2S7BNonSignDelegate((int)RRGGBBGainTable[gnum, m, n, color], out temp);
                                // UniTmp.txt gets the rounded raw gain instead of the encoded
                                // difference, so the two files line up cell for cell.
                                real_Table_byte_value = Math.Round(Disrict[m, n].CT_TarCoor[gnum].CT_Gain[color], 0);
                            }
                            // Padding cells print as 0x00 in Uni.txt and as 0 in UniTmp.txt.
                            string wr = "0x" + temp.ToString("X2");
                            UcTab.Write(wr + ",\t"); // padding 0 for hex form
                            wr = real_Table_byte_value.ToString();
                            UcTabTest.Write(wr + ",\t"); // padding 0 for hex form
                        }
                        UcTab.WriteLine();
                        UcTabTest.WriteLine();
                    }
                    UcTab.WriteLine("},"); //End NSCx
                    UcTabTest.WriteLine("},"); //End NSCx

                    UcTab.WriteLine();
                    UcTabTest.WriteLine();
                }
            }
            UcTab.Close();
            UcTabTest.Close();
            #region B1_0005
            Int32 num = 0;
            Int32 afterCCnum = 0;
            Int32 verticalCCnum = 0;
            Int32 HashNum = 0;
            // Header of the reduced table: two zero bytes, then two bytes per color, high nibble
            // level 2 and low nibble level 3, then level 0 and level 1.
            UcRawTable_AA_2[HashNum++] = 0;
            UcRawTable_AA_2[HashNum++] = 0;
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[2, 0] << 4) | Lut[3, 0]);
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[0, 0] << 4) | Lut[1, 0]);
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[2, 1] << 4) | Lut[3, 1]);
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[0, 1] << 4) | Lut[1, 1]);
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[2, 2] << 4) | Lut[3, 2]);
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[0, 2] << 4) | Lut[1, 2]);

            // Sum of the eight header bytes, stored high byte first; e.g. six bytes of 0x22 give
            // 204, stored as 0x00, 0xCC.
            verticalCCnum = 0;
            for (int k = HashNum - 8; k < HashNum; k++)
            {
                verticalCCnum += UcRawTable_AA_2[k];
            }
            UcRawTable_AA_2[HashNum++] = (byte)(verticalCCnum >> 8); //CC
            UcRawTable_AA_2[HashNum++] = (byte)(verticalCCnum);//CC
            
            // For each cell, colors go R, G, B and levels run 4 down to 0; UcRawTable_AA_all gets
            // all five levels, with level 4 and out-of-grid cells as zero, while UcRawTable_AA_2
            // gets only the four real levels of in-grid nodes, i.e. 15 bytes against 12 per node.
            for (n = 0; n < i; n++)
            {
                for (int m = 0; m < j; m++)
                {
                    for (int hc = 0; hc < 3; hc++)
                    {
                        for (int g = 4; g >= 0; g--)
                        {
                            byte converter = 0;
                            if (m < hNodeQty && n < vNodeQty && g < 4)
                            {
                                if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel._5_SET_ ||
                                    SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.MERCURY ||
                                    SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.MINERVA ||
                                    SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.PA32S_5120 ||
                                    SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.VENUS)
                                    UF2S8BNonSignDelegate((int)RRGGBBGainTable[g, m, n, hc], out converter);
                                else
                                    UF2S7BNonSignDelegate((int)RRGGBBGainTable[g, m, n, hc], out converter);
                                UcRawTable_AA_2[HashNum++] = converter;
                            }
                            UcRawTable_AA_all[num++] = converter;
                        }
                    }
                }
            }
            // The six shift bytes follow the level data, in the same order as the header above.
            UcRawTable_AA_all[num++] = (byte)((Lut[2, 0] << 4) | Lut[3, 0]);
            UcRawTable_AA_all[num++] = (byte)((Lut[0, 0] << 4) | Lut[1, 0]);
            UcRawTable_AA_all[num++] = (byte)((Lut[2, 1] << 4) | Lut[3, 1]);
            UcRawTable_AA_all[num++] = (byte)((Lut[0, 1] << 4) | Lut[1, 1]);
            UcRawTable_AA_all[num++] = (byte)((Lut[2, 2] << 4) | Lut[3, 2]);
            UcRawTable_AA_all[num++] = (byte)((Lut[0, 2] << 4) | Lut[1, 2]);

            // verticalCCnum is not reset before this loop, so the stored sum is the header sum
            // from above plus every byte of UcRawTable_AA_all written so far.
            for (int k = 0; k < num; k++)
            {
                verticalCCnum += UcRawTable_AA_all[k];
            }

            // Only the low 16 bits of the sum are kept, high byte first.
            UcRawTable_AA_all[num++] = (byte)(verticalCCnum >> 8); //CC
            UcRawTable_AA_all[num++] = (byte)(verticalCCnum);//CC
            // Copies the packed table to the start of the fixed-size image and fills the rest with
            // 0xFF.
            for (int g = 0; g < UcRawTableB1_0005.Length; g++)
            {
                if (g < num)
                    UcRawTableB1_0005[g] = UcRawTable_AA_all[g];
                else
                    UcRawTableB1_0005[g] = 0xFF;
            }
            File.WriteAllBytes(folderPath + "/" + UcRawtable, UcRawTableB1_0005);
            m_UF_LutHexData = UcRawTableB1_0005;
            #endregion
            #region E4 1 tap , AA_2 Raw 
            // The tail sum covers only node bytes, starting at index 10 to skip the 8-byte header
            // and its 2-byte sum, and is appended high byte first.
            afterCCnum = 0;//CheckSum
            verticalCCnum = 0;
            for (int k = 10; k < HashNum; k++)
            {
                verticalCCnum += UcRawTable_AA_2[k];
            }
            UcRawTable_AA_2[HashNum++] = (byte)(verticalCCnum >> 8); //CC
            UcRawTable_AA_2[HashNum++] = (byte)(verticalCCnum);//CC
            File.WriteAllBytes(folderPath + "/" + UcRawtable_PA329_Reduce, UcRawTable_AA_2);
            #endregion
            #region E4_2 Raw 
            // One row per level, each as long as the padded grid, to feed the compressor.
            UcRawTable_PA329_ColorPanel_SinglePipe_Compress = new byte[4, hexIndex];

            // This loop runs once with SingleLayer = 1, so only color index 1 is compressed.
            for (int SingleLayer = 1; SingleLayer <= 1; SingleLayer++)
            {
                for (int g = 0; g < 4; g++) //255,191,127,63
                {
                    for (n = 0; n < Compress_NodeY; n++)//33 = vertical nodes
                    {
                        for (int m = 0; m < Compress_NodeX; m++)//65 = horizontal nodes
                        {
                            byte converter = 0;
                            // Always the 7-bit form here, whatever the model; cells outside the
                            // node grid stay zero.
                            if (m < hNodeQty && n < vNodeQty && g < 4)
                                UF2S7BNonSignDelegate((int)RRGGBBGainTable[g, m, n, SingleLayer], out converter);
                            UcRawTable_PA329_ColorPanel_SinglePipe_Compress[g, afterCCnum++] = converter;
                            // Each level writes exactly hexIndex cells, so the index wraps back to
                            // 0 just as the next level starts; e.g. 2665 writes for 65 by 41.
                            if (afterCCnum >= hexIndex)
                                afterCCnum = 0;
                        }
                    }
                }
                byte[,] temp_PA329_UC;
                // Produces one compressed row per level, CompressNodeQty bytes each.
                drvCompressDeMura(UcRawTable_PA329_ColorPanel_SinglePipe_Compress, out temp_PA329_UC);
                byte[] temp_PA329_UC_1D = new byte[temp_PA329_UC.Length + 2];
                int k = 0, CC_temp = 0;
                // The checksum is an XOR of all compressed bytes, stored low byte first; since it
                // XORs bytes, the second byte is always 0.
                for (int c = 0; c < temp_PA329_UC.GetLength(0); c++)
                {
                    for (int g = 0; g < CompressNodeQty; g++)
                    {
                        temp_PA329_UC_1D[k] = temp_PA329_UC[c, g];
                        CC_temp ^= temp_PA329_UC_1D[k];
                        k++;
                    }
                }
                temp_PA329_UC_1D[k++] = (byte)CC_temp;
                temp_PA329_UC_1D[k++] = (byte)(CC_temp >> 8);
                File.WriteAllBytes(folderPath + "/" + UcRawtableB1, temp_PA329_UC_1D);
                #region CLOCK GAIN EE 4d0B
                // Ten bytes: two zeros, the six shift bytes in header order, then their XOR as low
                // byte and a zero high byte.
                byte[] Clock_Table = new byte[10];
                CC_temp = 0;
                Clock_Table[0] = 0;
                Clock_Table[1] = 0;
                Clock_Table[2] = (byte)((Lut[2, 0] << 4) | Lut[3, 0]);
                Clock_Table[3] = (byte)((Lut[0, 0] << 4) | Lut[1, 0]);
                Clock_Table[4] = (byte)((Lut[2, 1] << 4) | Lut[3, 1]);
                Clock_Table[5] = (byte)((Lut[0, 1] << 4) | Lut[1, 1]);
                Clock_Table[6] = (byte)((Lut[2, 2] << 4) | Lut[3, 2]);
                Clock_Table[7] = (byte)((Lut[0, 2] << 4) | Lut[1, 2]);
                for (int ce = 0; ce < 8; ce++)
                {
                    CC_temp ^= Clock_Table[ce];
                }
                Clock_Table[8] = (byte)(CC_temp);
                Clock_Table[9] = (byte)(CC_temp >> 8);
                File.WriteAllBytes(folderPath + "/" + UcCGaintable, Clock_Table);
                #endregion
            }
            #endregion
        }
        /// <summary>
        /// Same pipeline as GenerateUCLayerLut_TVtool4k2k_2, except that nodes flagged in Valid are
        /// forced to fixed gains, every table loop covers the padded grid, only _5_SET_ uses 8-bit
        /// encoding, and both reduced tables get test-point names. Uni.txt, UniTmp.txt, UniBin.bin
        /// and UniCGainBin.bin keep the same names, so one generator replaces the other's files.
        /// </summary>
        private void GenerateUCLayerLut_TVtool4k2k_TestPoint(bool pLinear = false, bool pUpdate = false)
        {
            UFTableFormat_2sComplement_7bitDelegate UF2S7BNonSignDelegate = delegate(int input, out byte output)
            { output = (byte)input; output = (byte)(output & 0x7F); };
            UFTableFormat_2sComplement_7bitDelegate UF2S8BNonSignDelegate = delegate(int input, out byte output)
            { output = (byte)input; output = (byte)(output & (0xFF)); };
            int Compress_NodeX = 0, Compress_NodeY = 0, CompressNodeQty = MAX_COMPRESS_NODES_PA329;

            string folderPath = System.AppDomain.CurrentDomain.BaseDirectory;
            if (WorkingDirectory != "")
            {
                folderPath = WorkingDirectory;
            }
            m_255RGBLut = new double[4, hNodeQty, vNodeQty, 3];
            m_lutShift = new int[4, 3];
            double[,,,] RRGGBBGainTable = new double[4, hNodeQty, vNodeQty, 3];
            int hexIndex = MAX_NODES_Hor_PA329 * MAX_NODES_Ver_PA329; //local hex index

            if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.ULLUR14A_2K13)
            {
                Compress_NodeX = MAX_NODES_Hor_PA27A;
                Compress_NodeY = MAX_NODES_Ver_PA27A;
                CompressNodeQty = MAX_COMPRESS_NODES_PA27A;
            }
            else
            {
                Compress_NodeX = MAX_NODES_Hor_PA329;
                Compress_NodeY = MAX_NODES_Ver_PA329;
                CompressNodeQty = MAX_COMPRESS_NODES_PA329;
            }
            hexIndex = Compress_NodeX * Compress_NodeY;

            byte[] UcRawTable_AA_all = new byte[Compress_NodeY * Compress_NodeX * 5 * 3 + 2 + 6];//pack-bit
            byte[] UcRawTable_AA_2 = new byte[vNodeQty * hNodeQty * 4 * 3 + 2 + 8 + 2];//pack-bit

            // 2013 TestPoint Bin

            byte[] UcRawTableB1_0005 = new byte[0x1000 * 10];
            if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.ULLUR14A_2K13)
                UcRawTableB1_0005 = new byte[0x1000 * 16];
            else
                UcRawTableB1_0005 = new byte[0x1000 * 10];
            double RccTable_255 = 255.9375;
            double[] Max = new double[3];
            int[,] Lut = new int[4, 3];
            System.IO.StreamWriter UcTab, UcTabTest;
            int n;//pipe
            byte temp = 0;
            byte[,] UcRawTable_PA329_ColorPanel_SinglePipe_Compress;
            if (pLinear)
            {
                double factor = 191 / 255.0;
                for (int color = 0; color < 3; color++)
                {
                    for (int gnum = 1; gnum < 4; gnum++)
                    {
                        if (gnum == 0) factor = 1.0;
                        else if (gnum == 1) factor = 191 / 255.0;
                        else if (gnum == 2) factor = 127 / 255.0;
                        else if (gnum == 3) factor = 63 / 255.0;
                        for (n = 0; n < vNodeQty; n++)
                            for (int m = 0; m < hNodeQty; m++)
                                Disrict[m, n].CT_TarCoor[gnum].CT_Gain[color] = (int)(Disrict[m, n].CT_TarCoor[0].CT_Gain[color] * factor);//*2, if external mode
                    }
                }
            }
            for (int color = 0; color < 3; color++)//RGB 3 colors
            {
                for (int gnum = 0; gnum < 4; gnum++) //255,191,127,63
                {
                    Max[0] = Max[1] = Max[2] = 0.0;
                    if (gnum == 0) RccTable_255 = 255;
                    else if (gnum == 1) RccTable_255 = 191;
                    else if (gnum == 2) RccTable_255 = 127;
                    else if (gnum == 3) RccTable_255 = 63;
                    for (n = 0; n < vNodeQty; n++)//33 = vertical nodes
                    {
                        for (int m = 0; m < hNodeQty; m++)//65 = horizontal nodes
                        {
                            // The forced gain is written into the node itself, so it persists
                            // after the run; its difference is -63, which, as the largest
                            // magnitude, selects shift 4, quantizes to -63 and encodes in 7 bits
                            // as 0x41.
                            if (Valid[m, n] == true)
                            {
                                Disrict[m, n].CT_TarCoor[gnum].CT_Gain[color] = RccTable_255 - 63;
                            }
                            RRGGBBGainTable[gnum, m, n, color] = Disrict[m, n].CT_TarCoor[gnum].CT_Gain[color];//measure data
                            if (pUpdate)//for tvtools' extrnal mode api.
                                m_255RGBLut[gnum, m, n, color] = Disrict[m, n].CT_TarCoor[gnum].CT_Gain[color];
                            if (n == (vNodeQty - 1) && gnum == 3 && RRGGBBGainTable[gnum, m, n, color] > 255)
                                RRGGBBGainTable[gnum, m, n, color] = 255.0;//sometimes too large
                            RRGGBBGainTable[gnum, m, n, color] -= RccTable_255;//calculate each table's difference
                            if (Math.Abs(RRGGBBGainTable[gnum, m, n, color]) > Math.Abs(Max[color]))//find max difference in each table
                                Max[color] = RRGGBBGainTable[gnum, m, n, color];
                        }

                    }
                    if (Max[color] >= -4.0 && Max[color] <= 3.9375)
                        Lut[gnum, color] = 0;
                    else if (Max[color] >= -8.0000 && Max[color] <= 7.875)
                        Lut[gnum, color] = 1;
                    else if (Max[color] >= -16.0 && Max[color] <= 15.750)
                        Lut[gnum, color] = 2;
                    else if (Max[color] >= -32.0 && Max[color] <= 31.500)
                        Lut[gnum, color] = 3;
                    else if (Max[color] >= -64.0 && Max[color] <= 63.0)
                        Lut[gnum, color] = 4;
                    else if (Max[color] >= -128.0 && Max[color] <= 126.0)
                        Lut[gnum, color] = 5;
                    else if (Max[color] >= -256.0 && Max[color] <= 252.0)
                        Lut[gnum, color] = 6;
                    m_lutShift[gnum, color] = Lut[gnum, color];//save shift
                }
            }
            #region Create txt file
            UcTab = new StreamWriter(folderPath + "/Uni.txt");
            UcTabTest = new StreamWriter(folderPath + "/UniTmp.txt");
            // UcRawtableB1 holds the compressed image and UcRawtable_PA329_Reduce the reduced
            // table, which is renamed for ULLUR14A_2K13.
            string UcRawtable = "UniBin.bin", UcRawtableB1 = "UniReduceBin_PA329_TestPoint.Bin.Test", UcCGaintable = "UniCGainBin.bin", UcRawtable_PA329_Reduce = "UniReduceBin_PA32U_TestPoint.Bin.Test";
            if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.ULLUR14A_2K13)
            {
                UcRawtable_PA329_Reduce = "UniReduceBin_PA27A_TestPoint.Bin.Test";
            }
            #endregion

            UcTab.WriteLine("// LayerGain");
            UcTab.WriteLine("{");
            for (int hc = 0; hc < 3; hc++)
            {
                UcTab.Write("0x");
                UcTab.Write(Lut[2, hc].ToString());
                UcTab.Write(Lut[3, hc].ToString()); //write for 255 125 
                UcTab.Write(",\t");
                UcTab.Write("0x");
                UcTab.Write(Lut[0, hc].ToString());
                UcTab.Write(Lut[1, hc].ToString());//write for 63 0
                if (hc != 2)//write for 127 191 
                {
                    UcTab.Write(",\t");
                }
                else
                {
                    UcTab.WriteLine();
                }
            }
            UcTab.WriteLine("}");
            UcTab.WriteLine();
            for (int color = 0; color < 3; color++)//RGB
            {
                for (int gnum = 0; gnum <= 4; gnum++)//NSC1-NSC4
                {
                    UcTab.WriteLine("// Table " + (_ColorType)(color + 1) + gnum + " ");
                    UcTab.WriteLine("{");
                    UcTabTest.WriteLine("// Table " + (_ColorType)(color + 1) + gnum + " ");
                    UcTabTest.WriteLine("{");
                    temp = 0;
                    // Unlike the other generator, rows and columns always come from the padded
                    // grid, whatever the model.
                    for (n = 0; n < Compress_NodeY; n++)
                    {
                        for (int m = 0; m < Compress_NodeX; m++)
                        {
                            temp = 0;
                            double real_Table_byte_value = 0;
                            if (m < hNodeQty && n < vNodeQty && gnum < 4)
                            {
                                RRGGBBGainTable[gnum, m, n, color] = Math.Round(RRGGBBGainTable[gnum, m, n, color] * 16 / Math.Pow(2, Lut[gnum, color]), 0); //So Lut as 7-bit to compress data
                                // Only _5_SET_ keeps the full low byte here; every other model
                                // uses the 7-bit form.
                                if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel._5_SET_)
                                    UF2S8BNonSignDelegate((int)RRGGBBGainTable[gnum, m, n, color], out temp);
                                else
                                    UF2S7BNonSignDelegate((int)RRGGBBGainTable[gnum, m, n, color], out temp);
                                real_Table_byte_value = Math.Round(Disrict[m, n].CT_TarCoor[gnum].CT_Gain[color], 0);
                            }
                            string wr = "0x" + temp.ToString("X2");
                            UcTab.Write(wr + ",\t"); // padding 0 for hex form
                            wr = real_Table_byte_value.ToString();
                            UcTabTest.Write(wr + ",\t"); // padding 0 for hex form
                        }
                        UcTab.WriteLine();
                        UcTabTest.WriteLine();
                    }
                    UcTab.WriteLine("},"); //End NSCx
                    UcTabTest.WriteLine("},"); //End NSCx

                    UcTab.WriteLine();
                    UcTabTest.WriteLine();
                }
            }
            UcTab.Close();
            UcTabTest.Close();

            #region E4 1 tap , AA_2 Raw 
            Int32 num = 0;//CheckSum
            Int32 afterCCnum = 0;
            Int32 verticalCCnum = 0;
            Int32 HashNum = 0;
            UcRawTable_AA_2[HashNum++] = 0;
            UcRawTable_AA_2[HashNum++] = 0;
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[2, 0] << 4) | Lut[3, 0]);
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[0, 0] << 4) | Lut[1, 0]);
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[2, 1] << 4) | Lut[3, 1]);
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[0, 1] << 4) | Lut[1, 1]);
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[2, 2] << 4) | Lut[3, 2]);
            UcRawTable_AA_2[HashNum++] = (byte)((Lut[0, 2] << 4) | Lut[1, 2]);

            verticalCCnum = 0;
            for (int k = HashNum - 8; k < HashNum; k++)
            {
                verticalCCnum += UcRawTable_AA_2[k];
            }
            UcRawTable_AA_2[HashNum++] = (byte)(verticalCCnum >> 8); //CC
            UcRawTable_AA_2[HashNum++] = (byte)(verticalCCnum);//CC
            // Same cell, color and level order as the other generator, but over the padded grid
            // for every model.
            for (n = 0; n < Compress_NodeY; n++)
            {
                for (int m = 0; m < Compress_NodeX; m++)
                {
                    for (int hc = 0; hc < 3; hc++)
                    {
                        for (int g = 4; g >= 0; g--)
                        {
                            byte converter = 0;
                            if (m < hNodeQty && n < vNodeQty && g < 4)
                            {
                                if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel._5_SET_)
                                    UF2S8BNonSignDelegate((int)RRGGBBGainTable[g, m, n, hc], out converter);
                                else
                                    UF2S7BNonSignDelegate((int)RRGGBBGainTable[g, m, n, hc], out converter);
                                UcRawTable_AA_2[HashNum++] = converter;
                            }
                            UcRawTable_AA_all[num++] = converter;
                        }
                    }
                }
            }
            UcRawTable_AA_all[num++] = (byte)((Lut[2, 0] << 4) | Lut[3, 0]);
            UcRawTable_AA_all[num++] = (byte)((Lut[0, 0] << 4) | Lut[1, 0]);
            UcRawTable_AA_all[num++] = (byte)((Lut[2, 1] << 4) | Lut[3, 1]);
            UcRawTable_AA_all[num++] = (byte)((Lut[0, 1] << 4) | Lut[1, 1]);
            UcRawTable_AA_all[num++] = (byte)((Lut[2, 2] << 4) | Lut[3, 2]);
            UcRawTable_AA_all[num++] = (byte)((Lut[0, 2] << 4) | Lut[1, 2]);

            // verticalCCnum still holds the header sum at this point, so it is part of the stored
            // total.
            for (int k = 0; k < num; k++)
            {
                verticalCCnum += UcRawTable_AA_all[k];
            }

            UcRawTable_AA_all[num++] = (byte)(verticalCCnum >> 8); //CC
            UcRawTable_AA_all[num++] = (byte)(verticalCCnum);//CC
            for (int g = 0; g < UcRawTableB1_0005.Length; g++)
            {
                if (g < num)
                    UcRawTableB1_0005[g] = UcRawTable_AA_all[g];
                else
                    UcRawTableB1_0005[g] = 0xFF;
            }
            File.WriteAllBytes(folderPath + "/" + UcRawtable, UcRawTableB1_0005);
            m_UF_LutHexData = UcRawTableB1_0005;

            afterCCnum = 0;
            verticalCCnum = 0;
            // Tail sum over node bytes only, from index 10, stored high byte first.
            for (int k = 10; k < HashNum; k++)
            {
                verticalCCnum += UcRawTable_AA_2[k];
            }
            UcRawTable_AA_2[HashNum++] = (byte)(verticalCCnum >> 8); //CC
            UcRawTable_AA_2[HashNum++] = (byte)(verticalCCnum);//CC
            File.WriteAllBytes(folderPath + "/" + UcRawtable_PA329_Reduce, UcRawTable_AA_2);
            #endregion
            #region E4_2 Raw 
            UcRawTable_PA329_ColorPanel_SinglePipe_Compress = new byte[4, hexIndex];

            for (int SingleLayer = 1; SingleLayer <= 1; SingleLayer++)
            {
                for (int g = 0; g < 4; g++) //255,191,127,63
                {
                    for (n = 0; n < Compress_NodeY; n++)//33 = vertical nodes
                    {
                        for (int m = 0; m < Compress_NodeX; m++)//65 = horizontal nodes
                        {
                            byte converter = 0;
                            if (m < hNodeQty && n < vNodeQty && g < 4)
                            {
                                // The compressed image again takes color index 1 only, always in
                                // 7-bit form.
                                UF2S7BNonSignDelegate((int)RRGGBBGainTable[g, m, n, SingleLayer], out converter);
                            }
                            UcRawTable_PA329_ColorPanel_SinglePipe_Compress[g, afterCCnum++] = converter;
                            if (afterCCnum >= hexIndex)
                                afterCCnum = 0;
                        }
                    }
                }
                byte[,] temp_PA329_UC;
                drvCompressDeMura(UcRawTable_PA329_ColorPanel_SinglePipe_Compress, out temp_PA329_UC);
                byte[] UcRawTableB1_0005_1D = new byte[temp_PA329_UC.Length + 2];
                int k = 0, CC_temp = 0;
                for (int c = 0; c < temp_PA329_UC.GetLength(0); c++)
                {
                    for (int g = 0; g < CompressNodeQty; g++)
                    {
                        UcRawTableB1_0005_1D[k] = temp_PA329_UC[c, g];
                        CC_temp ^= UcRawTableB1_0005_1D[k];
                        k++;
                    }
                }
                UcRawTableB1_0005_1D[k++] = (byte)CC_temp;
                UcRawTableB1_0005_1D[k++] = (byte)(CC_temp >> 8);
                File.WriteAllBytes(folderPath + "/" + UcRawtableB1, UcRawTableB1_0005_1D);
                #region CLOCK GAIN EE 4d0B
                byte[] Clock_Table = new byte[10];
                CC_temp = 0;
                Clock_Table[0] = 0;
                Clock_Table[1] = 0;
                Clock_Table[2] = (byte)((Lut[2, 0] << 4) | Lut[3, 0]);
                Clock_Table[3] = (byte)((Lut[0, 0] << 4) | Lut[1, 0]);
                Clock_Table[4] = (byte)((Lut[2, 1] << 4) | Lut[3, 1]);
                Clock_Table[5] = (byte)((Lut[0, 1] << 4) | Lut[1, 1]);
                Clock_Table[6] = (byte)((Lut[2, 2] << 4) | Lut[3, 2]);
                Clock_Table[7] = (byte)((Lut[0, 2] << 4) | Lut[1, 2]);
                for (int ce = 0; ce < 8; ce++)
                {
                    CC_temp ^= Clock_Table[ce];
                }
                Clock_Table[8] = (byte)(CC_temp);
                Clock_Table[9] = (byte)(CC_temp >> 8);
                File.WriteAllBytes(folderPath + "/" + UcCGaintable, Clock_Table);
                #endregion
            }
            #endregion
        }
        #endregion
        #region old LUT Generate Tool

        /// <summary>
        /// Sets luminance targets on every node and then writes all tables; a nonzero
        /// pUser_Specified_Lum replaces the dimmest-node luminance, and pColorPanel chooses between
        /// BuildXYZGammaDB2 and BuildXYZGammaDB2_Mono.
        /// </summary>
        public void GenerateUCData(bool pColorPanel, bool pLinear, int pUser_Specified_Lum = 0)
        {
            double x, y, z, LumCorreCoef;

            Node TargetNode;

            // The centre node's white-255 measurement supplies the chromaticity for the target.
            _XYZ W255Center = Disrict[(int)(hNodeQty / 2.0), (int)(vNodeQty / 2.0)].m_W255Pat;

            SearchTargetNode(out TargetNode);

            TargetNode.CT_TarCoor[0].coor[0] = W255Center.sx;
            TargetNode.CT_TarCoor[0].coor[1] = W255Center.sy;
            // Converts xyY to XYZ: X = Y·sx/sy and Z = Y·sz/sy; e.g. Y 150 with sx 0.3, sy 0.3, sz
            // 0.4 gives X 150 and Z 200.
            if (pUser_Specified_Lum != 0)
            {
                y = pUser_Specified_Lum;
                x = y / W255Center.sy * W255Center.sx;
                z = y / W255Center.sy * W255Center.sz;
                TargetNode.CT_TarCoor[0].TCord.X = x;
                TargetNode.CT_TarCoor[0].TCord.Y = y;
                TargetNode.CT_TarCoor[0].TCord.Z = z;
            }
            else
            {
                // The scan starts at [0,0] and uses >=, so the body runs at least once and ties
                // move to the later node; the final target uses the lowest Y with the centre
                // chromaticity.
                LumCorreCoef = Disrict[0, 0].m_W255Pat.Y;
                for (int vc = 0; vc < vNodeQty; vc++)
                {
                    for (int hc = 0; hc < hNodeQty; hc++)
                    {
                        if (LumCorreCoef >= Disrict[hc, vc].m_W255Pat.Y)
                        {
                            LumCorreCoef = Disrict[hc, vc].m_W255Pat.Y;
                            x = LumCorreCoef / W255Center.sy * W255Center.sx;
                            y = LumCorreCoef;
                            z = LumCorreCoef / W255Center.sy * W255Center.sz;
                            TargetNode.CT_TarCoor[0].TCord.X = x;
                            TargetNode.CT_TarCoor[0].TCord.Y = y;
                            TargetNode.CT_TarCoor[0].TCord.Z = z;
                        }
                    }
                }
                // Only this branch rebuilds the target node here; with a user luminance it is
                // rebuilt in the per-node loop below, like every other node.
                if (pColorPanel)
                    TargetNode.BuildXYZGammaDB2();//original, using lum aes
                else
                    TargetNode.BuildXYZGammaDB2_Mono();//using lum aes
            }
            #region CT gain preprcessing
            // Targets for gray levels 255, 191, 127 and 63, each equal to the target XYZ times
            // ((255-64i)/255)^2.2, i.e. about 1, 0.530, 0.216 and 0.046; Y 150 gives about 150,
            // 79.4, 32.4 and 6.9.
            _XYZ[] CTxyz = new _XYZ[4];
            for (int i = 0; i < CTxyz.Length; i++)//4 gray scale
            {
                CTxyz[i] = new _XYZ();//NSC test
                LumCorreCoef = Math.Pow(((double)255 - 64 * i) / 255, 2.2);//Gamma 2.2
                CTxyz[i].X = (float)(TargetNode.CT_TarCoor[0].TCord.X * LumCorreCoef);
                CTxyz[i].Y = (float)(TargetNode.CT_TarCoor[0].TCord.Y * LumCorreCoef);
                CTxyz[i].Z = (float)(TargetNode.CT_TarCoor[0].TCord.Z * LumCorreCoef);
            }
            double _T_X, _T_Y, _T_Z;
            for (int n = 0; n < vNodeQty; n++)
            {
                for (int m = 0; m < hNodeQty; m++)
                {
                    for (int i = 0; i < CTxyz.Length; i++)//4 gray scale
                    {
                        // A node dimmer than the level-0 target keeps its own measured XYZ; since
                        // the default target is the dimmest node, this mostly matters for a user
                        // luminance brighter than some nodes.
                        if (i == 0
                            && Disrict[m, n].m_W255Pat.Y < CTxyz[0].Y)
                        {
                            _T_X = Disrict[m, n].m_W255Pat.X;
                            _T_Y = Disrict[m, n].m_W255Pat.Y;
                            _T_Z = Disrict[m, n].m_W255Pat.Z;
                        }
                        else // 255, 191, 127, 63
                        {
                            _T_X = CTxyz[i].X; // xyz to set gain
                            _T_Y = CTxyz[i].Y;
                            _T_Z = CTxyz[i].Z;
                        }
                        // All four levels are set before the node is rebuilt, so the build sees a
                        // complete set.
                        Disrict[m, n].setUserDefinedCTXYZ(i, _T_X, _T_Y, _T_Z);
                    }
                    if (pColorPanel)
                        Disrict[m, n].BuildXYZGammaDB2();//use gamma2.2 to calc XYZ, using ct as aes
                    else
                        Disrict[m, n].BuildXYZGammaDB2_Mono();//use gamma2.2 to calc XYZ, using ct as aes

                }
            }
            #endregion
            // pUpdate is false, so m_255RGBLut is reallocated and left all zero.
            GenerateUCLayerLut_TVtool4k2k_2(pLinear, false);
        }
        /// <summary>
        /// Same flow as GenerateUCData, but it ends in the test-point generator, so nodes flagged
        /// in Valid get forced gains.
        /// </summary>
        public void GenerateUCData_TestPoint(bool pColorPanel, bool pLinear, int pUser_Specified_Lum = 0)
        {
            double x, y, z, LumCorreCoef;

            Node TargetNode;

            _XYZ W255Center = Disrict[(int)(hNodeQty / 2.0), (int)(vNodeQty / 2.0)].m_W255Pat;

            SearchTargetNode(out TargetNode);

            TargetNode.CT_TarCoor[0].coor[0] = W255Center.sx;
            TargetNode.CT_TarCoor[0].coor[1] = W255Center.sy;
            if (pUser_Specified_Lum != 0)
            {
                y = pUser_Specified_Lum;
                x = y / W255Center.sy * W255Center.sx;
                z = y / W255Center.sy * W255Center.sz;
                TargetNode.CT_TarCoor[0].TCord.X = x;
                TargetNode.CT_TarCoor[0].TCord.Y = y;
                TargetNode.CT_TarCoor[0].TCord.Z = z;
            }
            else
            {
                // TCord is not assigned in this branch, so the levels below scale whatever TCord
                // the target node holds after BuildXYZGammaDB2.
                TargetNode.BuildXYZGammaDB2();
            }
            #region CT gain preprcessing
            _XYZ[] CTxyz = new _XYZ[4];
            for (int i = 0; i < CTxyz.Length; i++)//4 gray scale
            {
                CTxyz[i] = new _XYZ();//NSC test
                LumCorreCoef = Math.Pow(((double)255 - 64 * i) / 255, 2.2);//Gamma 2.2
                CTxyz[i].X = (float)(TargetNode.CT_TarCoor[0].TCord.X * LumCorreCoef);
                CTxyz[i].Y = (float)(TargetNode.CT_TarCoor[0].TCord.Y * LumCorreCoef);
                CTxyz[i].Z = (float)(TargetNode.CT_TarCoor[0].TCord.Z * LumCorreCoef);
            }
            double _T_X, _T_Y, _T_Z;
            for (int n = 0; n < vNodeQty; n++)
            {
                for (int m = 0; m < hNodeQty; m++)
                {
                    for (int i = 0; i < CTxyz.Length; i++)//4 gray scale
                    {
                        if (i == 0
                            && Disrict[m, n].m_W255Pat.Y < CTxyz[0].Y)
                        {
                            _T_X = Disrict[m, n].m_W255Pat.X;
                            _T_Y = Disrict[m, n].m_W255Pat.Y;
                            _T_Z = Disrict[m, n].m_W255Pat.Z;
                        }
                        else // 255, 191, 127, 63
                        {
                            _T_X = CTxyz[i].X; // xyz to set gain
                            _T_Y = CTxyz[i].Y;
                            _T_Z = CTxyz[i].Z;
                        }
                        Disrict[m, n].setUserDefinedCTXYZ(i, _T_X, _T_Y, _T_Z);
                    }
                    if (pColorPanel)
                        Disrict[m, n].BuildXYZGammaDB2();//use gamma2.2 to calc XYZ, using ct as aes
                    else
                        Disrict[m, n].BuildXYZGammaDB2_Mono();//use gamma2.2 to calc XYZ, using ct as aes

                }
            }
            #endregion
            GenerateUCLayerLut_TVtool4k2k_TestPoint(pLinear, false);
        }
        #endregion
        #region CompressDeMuraData
        /// <summary>
        /// Compresses each row of pWhiteHexData (one per level) into the matching row of the
        /// output, sized by model to 1681 or 2091 bytes.
        /// </summary>
        private void drvCompressDeMura(byte[,] pWhiteHexData, out byte[,] g_u8CompressDeMuraTab)
        {
            int hexIndex = MAX_NODES_Hor_PA329 * MAX_NODES_Ver_PA329;
            if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.ULLUR14A_2K13)
                hexIndex = MAX_NODES_Hor_PA27A * MAX_NODES_Ver_PA27A;
            else if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.PA32UT50)
                hexIndex = MAX_NODES_Hor_PA329 * MAX_NODES_Ver_PA329;
            if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.ULLUR14A_2K13)
                g_u8CompressDeMuraTab = new byte[pWhiteHexData.GetLength(0), MAX_COMPRESS_NODES_PA27A];// [3][814];
            else if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.PA32UT50)
                g_u8CompressDeMuraTab = new byte[pWhiteHexData.GetLength(0), MAX_COMPRESS_NODES_PA329];
            else
                g_u8CompressDeMuraTab = new byte[pWhiteHexData.GetLength(0), MAX_COMPRESS_NODES_PA329];// [3][814];

            // The row is copied into a reused buffer, so the zero-to-128 rewrite inside
            // CompressDeMuraTable never reaches pWhiteHexData.
            byte[] UnCompressDeMuraTab = new byte[hexIndex];
            // The layer index is a byte because it is passed on as pLayerIndex.
            for (byte i = 0; i < pWhiteHexData.GetLength(0); i++)
            {
                for (int j = 0; j < hexIndex; j++)
                {
                    UnCompressDeMuraTab[j] = pWhiteHexData[i, j];
                }
                CompressDeMuraTable(ref UnCompressDeMuraTab, i, ref g_u8CompressDeMuraTab);
            }
        }

        /// <summary>
        /// Encodes one row of the padded grid as follows: for each grid row, one raw byte for its
        /// first node, then for each group of eight following nodes one direction byte and four
        /// bytes of paired 4-bit magnitudes. Each output row is built from zero.
        /// </summary>
        private void CompressDeMuraTable(ref byte[] u8Tab, byte pLayerIndex, ref byte[,] g_u8CompressDeMuraTab)
        {
            int iU8Index = 0;
            int iByteCount = 0;
            int Index1 = 0, Index2 = 0;
            byte ICode = 0, PCode = 0, DataBuf = 0;
            int hexIndex = MAX_NODES_Hor_PA329 * MAX_NODES_Ver_PA329; //local hex index
            int Compress_NodeX = MAX_NODES_Hor_PA329;
            int Compress_NodeY = MAX_NODES_Ver_PA329;
            int CompressNodeQty = MAX_COMPRESS_NODES_PA329;

            if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.ULLUR14A_2K13)
            {
                Compress_NodeX = MAX_NODES_Hor_PA27A;
                Compress_NodeY = MAX_NODES_Ver_PA27A;
                CompressNodeQty = MAX_COMPRESS_NODES_PA27A;
            }
            else if (SCALARCONTROL.MonitorModelName == SCALARCONTROL.SupportMonitorModel.PA32UT50)
            {
                Compress_NodeX = MAX_NODES_Hor_PA329;
                Compress_NodeY = MAX_NODES_Ver_PA329;
                CompressNodeQty = MAX_COMPRESS_NODES_PA329;
            }

            hexIndex = Compress_NodeX * Compress_NodeY;

            // Clears the whole output row, because the direction bytes below are built by adding
            // bits.
            for (iU8Index = 0; iU8Index < CompressNodeQty; iU8Index++)
                g_u8CompressDeMuraTab[pLayerIndex, iU8Index] = 0;

            // Every 0x00 input byte becomes 128 before any difference is taken, so it compares and
            // differences as 128.
            for (iU8Index = 0; iU8Index < hexIndex; iU8Index++)// The table that all values are 0 will generate fail rtk result
            {
                if (u8Tab[iU8Index] == 0)
                    u8Tab[iU8Index] = 128;
            }

            for (int Row = 0; Row < Compress_NodeY; Row++)
            {
                // DataBuf keeps the raw first value of the row for the comparisons done in the
                // row-start branch.
                g_u8CompressDeMuraTab[pLayerIndex, iByteCount] = u8Tab[Row * Compress_NodeX];
                DataBuf = u8Tab[Row * Compress_NodeX];
                iByteCount++;
                int index = 0;
                // With 65 columns the groups start at 0, 8, ..., 56, eight groups covering nodes 1
                // to 64, which gives 1+8*5 = 41 bytes per row; with 81 columns, ten groups give 51
                // bytes.
                for (index = 0; index < Compress_NodeX - 1; index += 8)
                {
                    Index1 = index + Row * Compress_NodeX + 1;
                    // Bit 0x80>>j is set when node j is greater than the node before it; e.g.
                    // rises at j = 0 and j = 3 give 0x80+0x10 = 0x90.
                    for (int j = 0; j < 8; j++)
                    {
                        // A node at a multiple of the column count is compared with DataBuf, and a
                        // greater value sets the whole byte to 128 rather than adding a bit.
                        if ((Index1 + j) % Compress_NodeX == 0)
                        {
                            if (u8Tab[Index1 + j] > DataBuf)
                            {
                                g_u8CompressDeMuraTab[pLayerIndex, iByteCount] = 128;
                            }
                        }
                        else if (u8Tab[Index1 + j] > u8Tab[Index1 + j - 1])
                        {
                            g_u8CompressDeMuraTab[pLayerIndex, iByteCount] += (byte)(0x80 >> j);
                        }
                    }
                    iByteCount++;
                    // Each step covers nodes j and j+1: ICode is node j against its predecessor,
                    // and PCode is node j+1 against node j.
                    for (int j = 0; j < 8; j += 2)//Quant PAE and AAE
                    {
                        if ((Index1 + j) % Compress_NodeX == 0)
                            ICode = (byte)Math.Abs(u8Tab[Index1 + j] - DataBuf);
                        else
                            ICode = (byte)Math.Abs(u8Tab[Index1 + j] - u8Tab[Index1 + j - 1]);
                        Index2 = Index1 + j + 1;
                        PCode = (byte)Math.Abs(u8Tab[Index2] - u8Tab[Index1 + j]);
                        // Casting the sum to byte keeps only ICode's low nibble as the high
                        // nibble, and PCode is masked to 4 bits; e.g. 128, 130, 135 give 2 and 5,
                        // stored as 0x25, while a difference of 18 is stored as 2.
                        g_u8CompressDeMuraTab[pLayerIndex, iByteCount] = (byte)((ICode << 4) + (PCode & 0x0F));
                        iByteCount++;
                    }
                }
            }
        }

        #endregion
    }
}
