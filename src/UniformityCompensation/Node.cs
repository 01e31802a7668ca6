/*
 * Holds the colour measurements of a display and turns them into per-channel drive levels that
 * reach a set of target colours. Measured XYZ values come in through setPatternXYZ or
 * setRGBPattrnXYZ for grey, red, green and blue levels 0–255, and the full-level primaries are
 * also kept as separate snapshots. Target colours come from built-in defaults, from a text file
 * read by ReadIniFile, or from setUserDefinedCTXYZ and setRGBasCTXYZ. BuildXYZGammaDB2, or its
 * Y-only _Mono counterpart, fills unmeasured grey levels by linear interpolation, expresses grey
 * levels and targets as amounts of the full primaries, and searches the grey ramp for fractional
 * levels stored in each target's CT_Gain. The Dump methods write these tables as tab-separated
 * text.
 */
using System;
using System.Linq;
using System.IO;


namespace UniformityCompensation
{
    /// <summary>
    /// One colour record: tristimulus X, Y, Z; virP, three weights that BuildXYZGammaDB2 fills with
    /// the amounts of full red, green and blue reproducing this XYZ; and valid, set only by the
    /// setters, so that interpolated levels can be told apart from measured ones.
    /// </summary>
    public struct _XYZ
    {
        public double X;
        public double Y;
        public double Z;
        public double[] virP;
        public bool valid;
        public string name;
        /// <summary>
        /// Chromaticity is each component divided by X + Y + Z, with 0 when the sum is not
        /// positive; for example X 20, Y 30, Z 50 gives sx 0.2 and sy 0.3.
        /// </summary>
        public double sx { get { if ((X + Y + Z) > 0) return X / (X + Y + Z); else return 0; } }
        public double sy { get { if ((X + Y + Z) > 0) return Y / (X + Y + Z); else return 0; } }
        public double sz { get { if ((X + Y + Z) > 0) return Z / (X + Y + Z); else return 0; } }
    }

    public class Node
    {
        const int Def_Tracking_CT_NO = 12;
        int User_Define_CoorNo = 0;
        /// <summary>
        /// ReadIniFile sets User_Define_CoorNo to the number of parsed file entries, so a file with
        /// no accepted lines leaves it at 0 and this reports 12.
        /// </summary>
        public int TargetCTNO { get { if (User_Define_CoorNo > 0) return User_Define_CoorNo; else return Def_Tracking_CT_NO; } }
        /// <summary>
        /// Indexed by grey level 0–255; only entries flagged valid act as measurement points for
        /// interpolation.
        /// </summary>
        _XYZ[] m_GrayPattern = new _XYZ[256]; //2^n Gray Level
        _XYZ[] m_RPat = new _XYZ[256];
        _XYZ[] m_GPat = new _XYZ[256];
        _XYZ[] m_BPat = new _XYZ[256];
        /// <summary>
        /// Set when level 255 of a colour is stored; assigning the struct copies X, Y, Z and valid,
        /// but the copy's virP refers to the same array as the level-255 entry. BuildXYZGammaDB2
        /// builds its matrix from these snapshots, not from the level arrays.
        /// </summary>
        public _XYZ m_R255Pat;
        public _XYZ m_G255Pat;
        public _XYZ m_B255Pat;
        public _XYZ m_W255Pat;
        public _CT_TarCoor[] CT_TarCoor = new _CT_TarCoor[Def_Tracking_CT_NO];
        /// <summary>
        /// Static offsets shared by all Node instances; only setCT_TarCoorDefault adds them, so
        /// entries read from a file are not shifted.
        /// </summary>
        public static double sxCof = 0;
        public static double syCof = 0;
        /// <summary>
        /// Static switch read by setPatternXYZ: when true, grey X and Z are rebuilt from Y.
        /// </summary>
        public static bool MonoPattern = false;
        public int GainMax = 128;
        public int GainMin = 28;
        public Node()
        {
            // Allocation has to run first, because setCT_TarCoorDefault writes into the coor and
            // CT_Gain arrays that iniCT_TarCoor creates.
            iniCT_TarCoor();
            setCT_TarCoorDefault();
            iniGrayPattern();
            iniRGBPattern();
        }
        /// <summary>
        /// Copies targets, grey and RGB data element by element. The virP, coor and CT_Gain arrays
        /// inside the structs are shared with pNode, not duplicated. The target array takes
        /// pNode's length. GainMax, GainMin and User_Define_CoorNo are not copied.
        /// </summary>
        public Node(Node pNode)
        {
            CT_TarCoor = new _CT_TarCoor[pNode.CT_TarCoor.Length];
            for (int i = 0; i < CT_TarCoor.Length; i++)
            {
                CT_TarCoor[i] = pNode.CT_TarCoor[i];
            }
            for (int i = 0; i < m_GrayPattern.Length; i++)
            {
                m_GrayPattern[i] = pNode.m_GrayPattern[i];
            }
            for (int i = 0; i < 256; i++)
            {
                m_RPat[i] = pNode.m_RPat[i];
                m_GPat[i] = pNode.m_GPat[i];
                m_BPat[i] = pNode.m_BPat[i];
            }
            m_R255Pat = pNode.m_R255Pat;
            m_G255Pat = pNode.m_G255Pat;
            m_B255Pat = pNode.m_B255Pat;
            m_W255Pat = pNode.m_W255Pat;
        }
        /// <summary>
        /// Gives every target slot fresh zeroed coor, CT_Gain and TCord.virP arrays, an empty name
        /// and valid false. Slots with an empty name are skipped by the matrix step and the Dump
        /// methods.
        /// </summary>
        public void iniCT_TarCoor()//make a instance 
        {
            for (int i = 0; i < CT_TarCoor.Length; i++)
            {
                CT_TarCoor[i].name = "";
                CT_TarCoor[i].coor = new double[2];
                CT_TarCoor[i].coor[0] = 0;
                CT_TarCoor[i].coor[1] = 0;
                CT_TarCoor[i].CT_Gain = new double[3];
                CT_TarCoor[i].CT_Gain[0] = 0;
                CT_TarCoor[i].CT_Gain[1] = 0;
                CT_TarCoor[i].CT_Gain[2] = 0;

                // Each pass also zeroes X, Y and Z of the red, green and blue snapshots, leaving
                // m_W255Pat alone, so calling this after the primaries are measured clears the
                // matrix that BuildXYZGammaDB2 builds from them.
                m_R255Pat.X = m_G255Pat.X = m_B255Pat.X = CT_TarCoor[i].TCord.X = 0;
                m_R255Pat.Y = m_G255Pat.Y = m_B255Pat.Y = CT_TarCoor[i].TCord.Y = 0;
                m_R255Pat.Z = m_G255Pat.Z = m_B255Pat.Z = CT_TarCoor[i].TCord.Z = 0;
                CT_TarCoor[i].TCord.virP = new double[3];
                CT_TarCoor[i].TCord.virP[0] = 0;
                CT_TarCoor[i].TCord.virP[1] = 0;
                CT_TarCoor[i].TCord.virP[2] = 0;
                CT_TarCoor[i].TCord.valid = false;
            }
        }
        /// <summary>
        /// Fills slots 0–4 with named chromaticity pairs and zero gains; the other slots keep the
        /// empty name set by iniCT_TarCoor.
        /// </summary>
        public void setCT_TarCoorDefault()
        {
            CT_TarCoor[0].name = "6500K";
            CT_TarCoor[0].coor[0] = 0.313;
            CT_TarCoor[0].coor[1] = 0.329;
            CT_TarCoor[0].CT_Gain[0] = 0;
            CT_TarCoor[0].CT_Gain[1] = 0;
            CT_TarCoor[0].CT_Gain[2] = 0;
            CT_TarCoor[0].TCord.virP = new double[3];

            CT_TarCoor[1].name = "5800K";
            CT_TarCoor[1].coor[0] = 0.326;
            CT_TarCoor[1].coor[1] = 0.341;
            CT_TarCoor[1].CT_Gain[0] = 0;
            CT_TarCoor[1].CT_Gain[1] = 0;
            CT_TarCoor[1].CT_Gain[2] = 0;

            CT_TarCoor[2].name = "9300K";
            CT_TarCoor[2].coor[0] = 0.283;
            CT_TarCoor[2].coor[1] = 0.297;
            CT_TarCoor[2].CT_Gain[0] = 0;
            CT_TarCoor[2].CT_Gain[1] = 0;
            CT_TarCoor[2].CT_Gain[2] = 0;

            CT_TarCoor[3].name = "5000K";
            CT_TarCoor[3].coor[0] = 0.346;
            CT_TarCoor[3].coor[1] = 0.359;
            CT_TarCoor[3].CT_Gain[0] = 0;
            CT_TarCoor[3].CT_Gain[1] = 0;
            CT_TarCoor[3].CT_Gain[2] = 0;
            
            CT_TarCoor[4].name = "7500K";
            CT_TarCoor[4].coor[0] = 0.299;
            CT_TarCoor[4].coor[1] = 0.315;
            CT_TarCoor[4].CT_Gain[0] = 0;
            CT_TarCoor[4].CT_Gain[1] = 0;
            CT_TarCoor[4].CT_Gain[2] = 0;
            // The sxCof/syCof offset is applied to all five default slots.
            for (int i = 0; i < (int)_CTType._CTSize; i++)
            {
                CT_TarCoor[i].coor[0] += sxCof;
                CT_TarCoor[i].coor[1] += syCof;
            }
        }
        /// <summary>
        /// Stores an absolute XYZ target in slot idx, which must lie inside CT_TarCoor. With X + Y
        /// + Z equal to 0 the chromaticity divisions give NaN. Example: X 95, Y 100, Z 108 stores
        /// coor (0.3135, 0.3300). The "UserDefined" name makes BuildXYZGammaDB2 take this XYZ as
        /// given rather than rebuild and rescale it from coor.
        /// </summary>
        public void setUserDefinedCTXYZ(int idx, double X, double Y, double Z)
        {
            CT_TarCoor[idx].name = "UserDefined";
            CT_TarCoor[idx].coor[0] = X / (X + Y + Z);
            CT_TarCoor[idx].coor[1] = Y / (X + Y + Z);
            CT_TarCoor[idx].CT_Gain[0] = 0;
            CT_TarCoor[idx].CT_Gain[1] = 0;
            CT_TarCoor[idx].CT_Gain[2] = 0;
            CT_TarCoor[idx].TCord.virP = new double[3];
            CT_TarCoor[idx].TCord.X = X;
            CT_TarCoor[idx].TCord.Y = Y;
            CT_TarCoor[idx].TCord.Z = Z;
        }
        /// <summary>
        /// Copies level 255 of the red, green and blue arrays (not the snapshots) into target slots
        /// 0–2, overwriting those slots. Because these names are not "UserDefined",
        /// BuildXYZGammaDB2 rebuilds TCord from coor. For slot 0 the inverse matrix times the red
        /// chromaticity is (1/(X+Y+Z), 0, 0) in exact arithmetic, which normalises to (1, 0, 0), so
        /// TCord returns to the red snapshot when that snapshot matches m_RPat[255].
        /// </summary>
        public void setRGBasCTXYZ()
        {
            double X = m_RPat[255].X;
            double Y = m_RPat[255].Y;
            double Z = m_RPat[255].Z;
            CT_TarCoor[0].name = "R";
            CT_TarCoor[0].coor[0] = X / (X + Y + Z);
            CT_TarCoor[0].coor[1] = Y / (X + Y + Z);
            CT_TarCoor[0].CT_Gain[0] = 0;
            CT_TarCoor[0].CT_Gain[1] = 0;
            CT_TarCoor[0].CT_Gain[2] = 0;
            CT_TarCoor[0].TCord.virP = new double[3];
            CT_TarCoor[0].TCord.X = X;
            CT_TarCoor[0].TCord.Y = Y;
            CT_TarCoor[0].TCord.Z = Z;
            X = m_GPat[255].X;
            Y = m_GPat[255].Y;
            Z = m_GPat[255].Z;
            CT_TarCoor[1].name = "G";
            CT_TarCoor[1].coor[0] = X / (X + Y + Z);
            CT_TarCoor[1].coor[1] = Y / (X + Y + Z);
            CT_TarCoor[1].CT_Gain[0] = 0;
            CT_TarCoor[1].CT_Gain[1] = 0;
            CT_TarCoor[1].CT_Gain[2] = 0;
            CT_TarCoor[1].TCord.virP = new double[3];
            CT_TarCoor[1].TCord.X = X;
            CT_TarCoor[1].TCord.Y = Y;
            CT_TarCoor[1].TCord.Z = Z;
            X = m_BPat[255].X;
            Y = m_BPat[255].Y;
            Z = m_BPat[255].Z;
            CT_TarCoor[2].name = "B";
            CT_TarCoor[2].coor[0] = X / (X + Y + Z);
            CT_TarCoor[2].coor[1] = Y / (X + Y + Z);
            CT_TarCoor[2].CT_Gain[0] = 0;
            CT_TarCoor[2].CT_Gain[1] = 0;
            CT_TarCoor[2].CT_Gain[2] = 0;
            CT_TarCoor[2].TCord.virP = new double[3];
            CT_TarCoor[2].TCord.X = X;
            CT_TarCoor[2].TCord.Y = Y;
            CT_TarCoor[2].TCord.Z = Z;
        }
        /// <summary>
        /// Allocates a fresh virP for every grey level, which BuildXYZGammaDB2 writes into, and
        /// clears every valid flag, discarding all earlier grey measurements.
        /// </summary>
        public void iniGrayPattern()//make a instance 
        {
            for (int i = 0; i < m_GrayPattern.Length; i++)
            {
                m_GrayPattern[i].virP = new double[3];
                m_GrayPattern[i].X = 0;
                m_GrayPattern[i].Y = 0;
                m_GrayPattern[i].Z = 0;
                m_GrayPattern[i].virP[0] = 0;
                m_GrayPattern[i].virP[1] = 0;
                m_GrayPattern[i].virP[2] = 0;
                m_GrayPattern[i].valid = false;
            }
        }
        /// <summary>
        /// Same reset for the red, green and blue level arrays; the full-level snapshots are not
        /// touched.
        /// </summary>
        public void iniRGBPattern()//make a instance 
        {
            for (int i = 0; i < 256; i++)
            {
                m_RPat[i].virP = new double[3];
                m_GPat[i].virP = new double[3];
                m_BPat[i].virP = new double[3];
                m_RPat[i].X = 0;
                m_RPat[i].Y = 0;
                m_RPat[i].Z = 0;
                m_RPat[i].virP[0] = 0;
                m_RPat[i].virP[1] = 0;
                m_RPat[i].virP[2] = 0;
                m_RPat[i].valid = false;
                m_GPat[i].X = 0;
                m_GPat[i].Y = 0;
                m_GPat[i].Z = 0;
                m_GPat[i].virP[0] = 0;
                m_GPat[i].virP[1] = 0;
                m_GPat[i].virP[2] = 0;
                m_GPat[i].valid = false;
                m_BPat[i].X = 0;
                m_BPat[i].Y = 0;
                m_BPat[i].Z = 0;
                m_BPat[i].virP[0] = 0;
                m_BPat[i].virP[1] = 0;
                m_BPat[i].virP[2] = 0;
                m_BPat[i].valid = false;
            }
        }
        /// <summary>
        /// Loads target slots from GP.ini in dirPath, or restores the defaults when that file is
        /// absent, and then clears the grey table. Both branches run iniCT_TarCoor, which zeroes
        /// the R, G and B snapshots, so this must be called before the primaries are measured.
        /// </summary>
        public void ReadIniFile(string dirPath)
        {
            string iniPath = dirPath + @"\GP.ini";
            if (File.Exists(iniPath))
                User_Define_CoorNo = iniFileParse(iniPath, out CT_TarCoor);
            else
            {
                User_Define_CoorNo = Def_Tracking_CT_NO;
                this.iniCT_TarCoor();
                this.setCT_TarCoorDefault();
            }
            this.iniGrayPattern();
        }
        /// <summary>
        /// Each accepted line gives one target: a name followed by x and y chromaticity, separated
        /// by spaces or tabs, for example "Warm 0.345 0.352". Lines whose first non-blank
        /// characters are // are skipped. The whole file is read up front, and the count of
        /// accepted lines is returned.
        /// </summary>
        private int iniFileParse(string iniFile, out _CT_TarCoor[] CT_TarCoor)
        {
            string line;
            int indexCT_TarCoor = 0;
            int indexLine = 0;
            string[] sArray;
            bool bname = false;
            bool bX = false;
            bool bY = false;
            StreamReader r = new StreamReader(iniFile);

            System.Text.RegularExpressions.Regex regNewLine = new System.Text.RegularExpressions.Regex(@"\n");
            string input = r.ReadToEnd();
            r.Close();
            string[] Strs = regNewLine.Split(input);
            // The array is sized by line count, but never below the 12 default slots, so the four
            // gain slots always exist; slots left over after the parsed entries keep an empty name.
            CT_TarCoor = new _CT_TarCoor[Math.Max(Strs.Length, Def_Tracking_CT_NO)];
            // ReadIniFile passes the field itself as the out argument, so after the assignment
            // above the field already refers to the new array, and this call initialises that new
            // array's slots.
            iniCT_TarCoor();

            System.Text.RegularExpressions.Regex SpaceOrTab = new System.Text.RegularExpressions.Regex(@" |\t|\r");
            while ((line = Strs[indexLine++]) != null)
            {
                if (line.Length > 0)
                {
                    sArray = SpaceOrTab.Split(line);
                    // Pieces are counted before empty ones are dropped, so "A  0.3" with two
                    // spaces passes with only two tokens and leaves y at 0. A trailing \r from
                    // Windows line endings becomes one more empty piece.
                    if (sArray.Length >= 3 && sArray[0] != null && sArray[1] != null && sArray[2] != null)
                    {
                        if (!line.TrimStart().StartsWith(@"//"))
                        {
                            CT_TarCoor[indexCT_TarCoor].coor = new double[2];
                            CT_TarCoor[indexCT_TarCoor].CT_Gain = new double[3];
                            bname = bX = bY = false;
                            // Empty pieces are skipped. The first real token becomes the name, the
                            // next two become x and y, and anything after y is ignored.
                            foreach (string Value in sArray)
                            {
                                if (Value == "")
                                    continue;
                                if (!bname)
                                {
                                    CT_TarCoor[indexCT_TarCoor].name = Value;
                                    bname = true;
                                }
                                else if (!bX)
                                {
                                    // double.Parse uses the current culture, so the decimal
                                    // separator in the file must match it. A malformed number
                                    // throws.
                                    CT_TarCoor[indexCT_TarCoor].coor[0] = double.Parse(Value);
                                    bX = true;
                                }
                                else if (!bY)
                                {
                                    CT_TarCoor[indexCT_TarCoor].coor[1] = double.Parse(Value);
                                    bY = true;
                                    break;
                                }
                            }
                            // Only accepted lines advance the slot index, so parsed entries are
                            // packed from slot 0 upward.
                            indexCT_TarCoor++;
                        }
                    }
                }
                // The loop stops after the last element is parsed, so a last line without a
                // newline still gives its entry; after a final newline that element is empty.
                if (indexLine >= Strs.Length)
                    break;
            }
            return indexCT_TarCoor;
        }
        /// <summary>
        /// pPatNum packs colour and level as colour × 256 + level. The quotient is cast to
        /// _ColorType and the remainder picks the level, so 300 gives colour value 1 and level 44.
        /// A quotient with no matching case returns false and stores nothing.
        /// </summary>
        public bool setPatternXYZ(int pPatNum, double pX, double pY, double pZ)
        {
            int index = pPatNum % 256;
            _ColorType type = (_ColorType)(pPatNum / 256);
            switch (type)
            {
                case _ColorType._White:
                    if (pPatNum != 255)
                    {
                        // In mono mode only the measured Y is kept, and the level takes the
                        // chromaticity of grey entry 255. With sx 0.3, sy 0.32 and pY 16: X = 15,
                        // Z = 19. Entry 255 must be stored before other levels, because until then
                        // sx and sy are 0 and the results are not finite.
                        double sx = m_GrayPattern[m_GrayPattern.Length - 1].sx;
                        double sy = m_GrayPattern[m_GrayPattern.Length - 1].sy;
                        if (MonoPattern)
                        {
                            m_GrayPattern[index].X = (pY / sy) * sx;
                            m_GrayPattern[index].Y = pY;
                            m_GrayPattern[index].Z = (pY / sy) * (1 - sx - sy);
                        }
                        else
                        {
                            m_GrayPattern[index].X = pX;
                            m_GrayPattern[index].Y = pY;
                            m_GrayPattern[index].Z = pZ;
                        }
                    }
                    else
                    {
                        m_GrayPattern[index].X = pX;
                        m_GrayPattern[index].Y = pY;
                        m_GrayPattern[index].Z = pZ;
                        // The snapshot is copied before valid is set below, so m_W255Pat keeps the
                        // entry's earlier valid value; its virP still refers to the same array.
                        m_W255Pat = m_GrayPattern[index];
                    }

                    m_GrayPattern[index].valid = true;
                    break;
                case _ColorType._Red:
                    m_RPat[index].X = pX;
                    m_RPat[index].Y = pY;
                    m_RPat[index].Z = pZ;
                    m_RPat[index].valid = true;
                    if (index == 255)
                        m_R255Pat = m_RPat[index];
                    break;
                case _ColorType._Green:
                    m_GPat[index].X = pX;
                    m_GPat[index].Y = pY;
                    m_GPat[index].Z = pZ;
                    m_GPat[index].valid = true;
                    if (index == 255)
                        m_G255Pat = m_GPat[index];
                    break;
                case _ColorType._Blue:
                    m_BPat[index].X = pX;
                    m_BPat[index].Y = pY;
                    m_BPat[index].Z = pZ;
                    m_BPat[index].valid = true;
                    if (index == 255)
                        m_B255Pat = m_BPat[index];
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Reads back stored or interpolated XYZ using the same colour × 256 + level packing. The
        /// outputs are 0 and the result is false when the colour part matches no case. Nothing
        /// checks valid, so an unmeasured level reads as 0 until BuildXYZGammaDB2 fills it.
        /// </summary>
        public bool GetPatternXYZ(int pPatNum, out double pX, out double pY, out double pZ)
        {
            double X = 0;
            double Y = 0;
            double Z = 0;
            pX = X;
            pY = Y;
            pZ = Z;
            int index = pPatNum % 256;
            _ColorType type = (_ColorType)(pPatNum / 256);
            switch (type)
            {
                case _ColorType._White:
                    X = m_GrayPattern[index].X;
                    Y = m_GrayPattern[index].Y;
                    Z = m_GrayPattern[index].Z;
                    break;
                case _ColorType._Red:
                    X = m_RPat[index].X;
                    Y = m_RPat[index].Y;
                    Z = m_RPat[index].Z;
                    break;
                case _ColorType._Green:
                    X = m_GPat[index].X;
                    Y = m_GPat[index].Y;
                    Z = m_GPat[index].Z;
                    break;
                case _ColorType._Blue:
                    X = m_BPat[index].X;
                    Y = m_BPat[index].Y;
                    Z = m_BPat[index].Z;
                    break;
                default:
                    return false;
            }

            pX = X;
            pY = Y;
            pZ = Z;
            return true;
        }

        /// <summary>
        /// Same storage as setPatternXYZ, but colour and level are passed separately. pPatNum must
        /// be 0–255 or indexing throws. White values are stored as given, even when MonoPattern is
        /// set.
        /// </summary>
        public bool setRGBPattrnXYZ(_ColorType pColor, int pPatNum, double pX, double pY, double pZ)
        {
            int index = pPatNum;
            switch (pColor)
            {
                case _ColorType._White:
                    m_GrayPattern[index].X = pX;
                    m_GrayPattern[index].Y = pY;
                    m_GrayPattern[index].Z = pZ;
                    m_GrayPattern[index].valid = true;
                    if (index == 255)
                        m_W255Pat = m_GrayPattern[index];
                    break;
                case _ColorType._Red:
                    m_RPat[index].X = pX;
                    m_RPat[index].Y = pY;
                    m_RPat[index].Z = pZ;
                    m_RPat[index].valid = true;
                    if (index == 255)
                        m_R255Pat = m_RPat[index];
                    break;
                case _ColorType._Green:
                    m_GPat[index].X = pX;
                    m_GPat[index].Y = pY;
                    m_GPat[index].Z = pZ;
                    m_GPat[index].valid = true;
                    if (index == 255)
                        m_G255Pat = m_GPat[index];
                    break;
                case _ColorType._Blue:
                    m_BPat[index].X = pX;
                    m_BPat[index].Y = pY;
                    m_BPat[index].Z = pZ;
                    m_BPat[index].valid = true;
                    if (index == 255)
                        m_B255Pat = m_BPat[index];
                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// 由实测的256点的Gamma数据，向RGB纯色图上投射。循环减少工作方式。假设Gamma曲线是单调的。
        /// 通过循环减少工作，可将问题，从原始的二分搜索，快速的分成几种特殊情况，进行处理，提高效率。
        /// </summary>
        public void BuildXYZGammaDB2()
        {
            // UpBnd and LowBnd bracket one span between consecutive set grey levels; the scan
            // starts at the top and chains the spans downward.
            int UpBnd = 255;
            int LowBnd = 255;
            bool isPatternUpbndFufil = false;
            bool isPatternLowbndFufil = false;
            bool isFirstValidPoint = false;

            //------------ Matrix part Start -------------------
            MatrixLibrary.Matrix m0;//Rpat
            MatrixLibrary.Matrix m1;//PatternXYZ
            MatrixLibrary.Matrix m2;//mInverse
            MatrixLibrary.Matrix m3, m4;//Temp;
            //------------ Matrix part End -------------------
            for (int p = (m_GrayPattern.Length - 1); p >= 0; p--)
            {
                if (m_GrayPattern[p].valid)
                {
                    // The first set level found pins the upper bound to 255, whether or not 255
                    // was set. If the highest set level is 200, levels 201–254 are drawn from
                    // whatever level 255 holds down to level 200. When 255 itself is set it
                    // becomes both bounds, and that empty span writes nothing.
                    if (!isFirstValidPoint)
                    {
                        isFirstValidPoint = true;
                        UpBnd = m_GrayPattern.Length - 1;
                        isPatternUpbndFufil = true;
                        isPatternLowbndFufil = false;
                    }

                    if (!isPatternUpbndFufil)
                    {
                        UpBnd = p;
                        isPatternUpbndFufil = true;
                    }
                    else if (!isPatternLowbndFufil)
                    {
                        LowBnd = p;
                        isPatternLowbndFufil = true;
                    }

                    if (isPatternUpbndFufil)
                    {
                        if (isPatternLowbndFufil)
                        {
                            // Fills the levels strictly between the bounds, and the lower bound
                            // then becomes the next upper bound. For example, set levels 255, 192
                            // and 128 give spans 254–193 and then 191–129.
                            IniGrayPatPeriodByLinear(UpBnd, LowBnd, ref m_GrayPattern);
                            isPatternLowbndFufil = false;
                            UpBnd = LowBnd;
                            isPatternUpbndFufil = true;
                        }
                    }
                }
            }
            // Below the lowest set level the table is ramped straight to level 0's own values,
            // which are zeros after iniGrayPattern.
            if (!m_GrayPattern[0].valid)
            {
                LowBnd = 0;
                IniGrayPatPeriodByLinear(UpBnd, LowBnd, ref m_GrayPattern);
            }

            //------------ Matrix calculate Part Start  -------------------
            m0 = new MatrixLibrary.Matrix(3, 3);
            m1 = new MatrixLibrary.Matrix(3, 1);
            m2 = new MatrixLibrary.Matrix(3, 3);
            m3 = new MatrixLibrary.Matrix(3, 1);
            m4 = new MatrixLibrary.Matrix(3, 1);
            // The columns of m0 are full red, green and blue XYZ, so m0 times weights (r, g, b) is
            // the XYZ of that mix, and m2, the inverse, maps any XYZ back to weights. All three
            // level-255 snapshots must be stored first.
            m0[0, 0] = m_R255Pat.X; m0[1, 0] = m_R255Pat.Y; m0[2, 0] = m_R255Pat.Z;
            m0[0, 1] = m_G255Pat.X; m0[1, 1] = m_G255Pat.Y; m0[2, 1] = m_G255Pat.Z;
            m0[0, 2] = m_B255Pat.X; m0[1, 2] = m_B255Pat.Y; m0[2, 2] = m_B255Pat.Z;
            m2 = MatrixLibrary.Matrix.Inverse(m0);
            for (int p = m_GrayPattern.Length - 1; p >= 0; p--)
            {
                // Each grey level with non-zero X gets weights; a full-white reading equal to the
                // sum of the three primaries gives virP (1, 1, 1). Levels whose X is 0 keep their
                // previous virP.
                if (m_GrayPattern[p].X != 0)
                {
                    m1[0, 0] = m_GrayPattern[p].X;
                    m1[1, 0] = m_GrayPattern[p].Y;
                    m1[2, 0] = m_GrayPattern[p].Z;

                    m3 = m2 * m1;
                    m_GrayPattern[p].virP[0] = m3[0, 0];
                    m_GrayPattern[p].virP[1] = m3[1, 0];
                    m_GrayPattern[p].virP[2] = m3[2, 0];
                }
            }

            for (int q = 0; q < CT_TarCoor.Length; q++)
            {
                if (CT_TarCoor[q].name != "")
                {
                    if (CT_TarCoor[q].name == "UserDefined")
                    {
                        m1[0, 0] = CT_TarCoor[q].TCord.X;
                        m1[1, 0] = CT_TarCoor[q].TCord.Y;
                        m1[2, 0] = CT_TarCoor[q].TCord.Z;
                    }
                    else
                    {
                        // Other targets have only x and y. Setting z = 1 − x − y gives a unit-sum
                        // xyz, and m4 is then the primary mix with that chromaticity, up to scale.
                        m1[0, 0] = CT_TarCoor[q].coor[0];
                        m1[1, 0] = CT_TarCoor[q].coor[1];
                        m1[2, 0] = 1 - m1[0, 0] - m1[1, 0];

                        // Dividing by the largest weight makes that channel exactly 1, giving the
                        // largest mix in which no weight exceeds 1; for example, weights (0.004,
                        // 0.005, 0.0045) become (0.8, 1, 0.9).
                        m4 = m2 * m1;
                        double MaxValue = Math.Max(Math.Max(m4[0, 0], m4[1, 0]), m4[2, 0]);
                        for (int i = 0; i < 3; i++)
                        {
                            m4[i, 0] /= MaxValue;
                        }

                        // TCord is that mix converted back to XYZ. m1 takes the same values, so
                        // the shared step below turns it into weights that match the normalised m4
                        // up to rounding.
                        m1[0, 0] = CT_TarCoor[q].TCord.X = m_R255Pat.X * m4[0, 0] + m_G255Pat.X * m4[1, 0] + m_B255Pat.X * m4[2, 0];
                        m1[1, 0] = CT_TarCoor[q].TCord.Y = m_R255Pat.Y * m4[0, 0] + m_G255Pat.Y * m4[1, 0] + m_B255Pat.Y * m4[2, 0];
                        m1[2, 0] = CT_TarCoor[q].TCord.Z = m_R255Pat.Z * m4[0, 0] + m_G255Pat.Z * m4[1, 0] + m_B255Pat.Z * m4[2, 0];
                    }
                    m3 = m2 * m1;
                    CT_TarCoor[q].TCord.virP[0] = m3[0, 0];
                    CT_TarCoor[q].TCord.virP[1] = m3[1, 0];
                    CT_TarCoor[q].TCord.virP[2] = m3[2, 0];
                }

            }
            //------------ Matrix calculate Part end  -------------------
            RGBPredictionExtRng2(8);
        }

        /// <summary>
        /// 由实测的256点的Gamma数据，向RGB纯色图上投射。循环减少工作方式。假设Gamma曲线是单调的。
        /// 通过循环减少工作，可将问题，从原始的二分搜索，快速的分成几种特殊情况，进行处理，提高效率。
        /// </summary>
        public void BuildXYZGammaDB2_Mono()
        {
            // Same grey interpolation as BuildXYZGammaDB2, but without the primary matrix, so the
            // R, G and B snapshots are not needed and targets are matched on Y alone.
            int UpBnd = 255;
            int LowBnd = 255;
            bool isPatternUpbndFufil = false;
            bool isPatternLowbndFufil = false;
            bool isFirstValidPoint = false;
            for (int p = (m_GrayPattern.Length - 1); p >= 0; p--)
            {
                if (m_GrayPattern[p].valid)
                {
                    if (!isFirstValidPoint)
                    {
                        isFirstValidPoint = true;
                        UpBnd = m_GrayPattern.Length - 1;
                        isPatternUpbndFufil = true;
                        isPatternLowbndFufil = false;
                    }

                    if (!isPatternUpbndFufil)
                    {
                        UpBnd = p;
                        isPatternUpbndFufil = true;
                    }
                    else if (!isPatternLowbndFufil)
                    {
                        LowBnd = p;
                        isPatternLowbndFufil = true;
                    }

                    if (isPatternUpbndFufil)
                    {
                        if (isPatternLowbndFufil)
                        {
                            IniGrayPatPeriodByLinear(UpBnd, LowBnd, ref m_GrayPattern);
                            isPatternLowbndFufil = false;
                            UpBnd = LowBnd;
                            isPatternUpbndFufil = true;
                        }

                    }
                }
            }
            if (!m_GrayPattern[0].valid)
            {
                LowBnd = 0;
                IniGrayPatPeriodByLinear(UpBnd, LowBnd, ref m_GrayPattern);
            }

            // Uses each target's TCord.Y as last set, for example by setUserDefinedCTXYZ or
            // setRGBasCTXYZ, because nothing in this method computes TCord.
            RGBPredictionExtRng_Mono(8);
        }

        /// <summary>
        /// 大间距的数据，利用线性插补，生成小间距的样本数据-----
        /// </summary>
        private void IniGrayPatPeriodByLinear(int pUpBnd, int pLowBnd, ref _XYZ[] pPat)
        {
            // Computes per-level slopes between the bounds. Example: Y 200 at 255 and 110 at 192
            // gives 90/63 ≈ 1.4286 per level, so level 224 gets 200 − 31 × 1.4286 ≈ 155.71. Equal
            // bounds give 0/0, which does no harm because the loop below then runs no pass.
            double GainR = 0;
            double GainG = 0;
            double GainB = 0;

            GainR = (pPat[pUpBnd].X - pPat[pLowBnd].X) / ((double)(pUpBnd - pLowBnd));
            GainG = (pPat[pUpBnd].Y - pPat[pLowBnd].Y) / ((double)(pUpBnd - pLowBnd));
            GainB = (pPat[pUpBnd].Z - pPat[pLowBnd].Z) / ((double)(pUpBnd - pLowBnd));
            // Only levels strictly between the bounds are written; the bounds are left alone, and
            // the filled levels keep valid false.
            for (int p = (pUpBnd - 1); p > pLowBnd; p--)
            {
                pPat[p].X = pPat[pUpBnd].X - (pUpBnd - p) * GainR;
                pPat[p].Y = pPat[pUpBnd].Y - (pUpBnd - p) * GainG;
                pPat[p].Z = pPat[pUpBnd].Z - (pUpBnd - p) * GainB;
            }
        }

        /// <summary>
        /// For each target slot and each of the three weights, finds the grey level bracketing the
        /// target weight, refined to 1/2^extBit of a level, and stores it in CT_Gain. It relies on
        /// weights rising with level, and slots are visited whether or not they are named.
        /// </summary>
        private void RGBPredictionExtRng2(int extBit)
        {
            double Gain = 0;
            for (int q = CT_TarCoor.Length - 1; q >= 0; q--)
            {
                for (int p = 0; p < 3; p++)
                {
                    for (int i = m_GrayPattern.Length - 1; i >= 0; i--)
                    {
                        Gain = m_GrayPattern[i].virP[p] - CT_TarCoor[q].TCord.virP[p];

                        // Scanning down, the first level whose weight does not exceed the target's
                        // is the lower neighbour i, so the target lies between i and i + 1.
                        if (Gain <= 0)
                        {
                            double point_num = 0;
                            if ((i + 1) < m_GrayPattern.Length)
                            {
                                // The step to level i + 1 is split into 2^extBit parts, and the
                                // remaining gap is rounded to whole parts. With extBit 8, weights
                                // 0.890 at 250 and 0.905 at 251, and a target of 0.900: the gap of
                                // 0.010 is 171 parts, so CT_Gain ≈ 250.668.
                                double pixel_Gain = (m_GrayPattern[i + 1].virP[p] - m_GrayPattern[i].virP[p]) / Math.Pow(2, extBit);
                                point_num = Math.Round((Math.Abs(Gain) / pixel_Gain), 0);
                            }
                            // Level 255 has no upper neighbour, so a target at or above its weight
                            // gets exactly 255. If no level is low enough, the gain keeps its
                            // previous value.
                            CT_TarCoor[q].CT_Gain[p] = i + (1 / Math.Pow(2, extBit)) * point_num;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Y-only counterpart: compares grey Y with each target's TCord.Y, covers target slots 0–3
        /// only, and writes one fractional level into all three gains.
        /// </summary>
        private void RGBPredictionExtRng_Mono(int extBit)
        {
            double Gain = 0;
            for (int q = 0; q < 4; q++)
            {
                for (int i = m_GrayPattern.Length - 1; i >= 0; i--)
                {
                    Gain = m_GrayPattern[i].Y - CT_TarCoor[q].TCord.Y;

                    if (Gain <= 0)
                    {
                        double point_num = 0;
                        if ((i + 1) < m_GrayPattern.Length)
                        {
                            double pixel_Gain = (m_GrayPattern[i + 1].Y - m_GrayPattern[i].Y) / Math.Pow(2, extBit);
                            point_num = Math.Round((Math.Abs(Gain) / pixel_Gain), 0);
                        }
                        CT_TarCoor[q].CT_Gain[0] = CT_TarCoor[q].CT_Gain[1] = CT_TarCoor[q].CT_Gain[2] = i + (1 / Math.Pow(2, extBit)) * point_num;
                        break;

                    }
                }
            }
        }

        /// <summary>
        /// Overwrites pFile with one row per grey level (XYZ, weights, gamma), then the three
        /// primaries, then each named target's XYZ, weights and gains. Numbers are formatted with
        /// the current culture.
        /// </summary>
        public void DumpXYZDB(string pFile)
        {
            string line = "";
            StreamWriter r = new StreamWriter(pFile);
            line = " " + "\t" + "X" + "\t" + "Y" + "\t" + "Z";
            r.WriteLine(line);
            double YBase = m_GrayPattern[m_GrayPattern.Length - 1].Y;
            int size = m_GrayPattern.Length - 1;
            for (int p = 0; p <= 255; p++)
            {
                line = "Gray" + p.ToString() + "\t" + m_GrayPattern[p].X.ToString("F2") + "\t" + m_GrayPattern[p].Y.ToString("F2") + "\t" + m_GrayPattern[p].Z.ToString("F2") + "\t";
                line += m_GrayPattern[p].virP[0].ToString("F3") + "\t" + m_GrayPattern[p].virP[1].ToString("F3") + "\t" + m_GrayPattern[p].virP[2].ToString("F3") + "\t";
                // Gamma per level is log(Y/Y255) / log(level/255). Level 128 with Y at 20% of
                // level 255 gives about 2.34. Level 255 gives 0/0, and level 0 with Y 0 gives
                // −∞/−∞; both print as NaN.
                double gamma = Math.Log(m_GrayPattern[p].Y / YBase) / Math.Log(p / (double)size);
                line += gamma.ToString("F2");
                r.WriteLine(line);
            }

            line = "Red" + "\t" + m_R255Pat.X.ToString() + "\t" + m_R255Pat.Y.ToString() + "\t" + m_R255Pat.Z.ToString();
            r.WriteLine(line);
            line = "Green" + "\t" + m_G255Pat.X.ToString() + "\t" + m_G255Pat.Y.ToString() + "\t" + m_G255Pat.Z.ToString();
            r.WriteLine(line);
            line = "Blue" + "\t" + m_B255Pat.X.ToString() + "\t" + m_B255Pat.Y.ToString() + "\t" + m_B255Pat.Z.ToString();
            r.WriteLine(line);

            for (int p = 0; p < CT_TarCoor.Length; p++)
            {
                if (CT_TarCoor[p].name != "")
                {
                    line = CT_TarCoor[p].name + "\t" + CT_TarCoor[p].TCord.X.ToString() + "\t" + CT_TarCoor[p].TCord.Y.ToString() + "\t" + CT_TarCoor[p].TCord.Z.ToString();
                    line += "\t" + CT_TarCoor[p].TCord.virP[0].ToString() + "\t" + CT_TarCoor[p].TCord.virP[1].ToString() + "\t" + CT_TarCoor[p].TCord.virP[2].ToString();
                    line += "\t" + CT_TarCoor[p].CT_Gain[0].ToString() + "\t" + CT_TarCoor[p].CT_Gain[1].ToString() + "\t" + CT_TarCoor[p].CT_Gain[2].ToString();
                    r.WriteLine(line);
                }
            }
            r.Close();
        }
        /// <summary>
        /// Writes only grey level 255 and the three primaries. With overwrite false the block is
        /// appended without a header, and the final blank line separates successive appended
        /// blocks.
        /// </summary>
        public void DumpWRGBXYZDB(string pFile, bool overwrite)
        {
            string line = "";
            StreamWriter r = new StreamWriter(pFile, !overwrite);
            line = " " + "\t" + "X" + "\t" + "Y" + "\t" + "Z";
            if (overwrite)
                r.WriteLine(line);
            for (int p = 255; p <= 255; p++)
            {
                line = "Gray" + p.ToString() + "\t" + m_GrayPattern[p].X.ToString("F2") + "\t" + m_GrayPattern[p].Y.ToString("F2") + "\t" + m_GrayPattern[p].Z.ToString("F2") + "\t";
                line += m_GrayPattern[p].virP[0].ToString("F3") + "\t" + m_GrayPattern[p].virP[1].ToString("F3") + "\t" + m_GrayPattern[p].virP[2].ToString("F3") + "\t";
                r.WriteLine(line);
            }

            line = "Red" + "\t" + m_R255Pat.X.ToString() + "\t" + m_R255Pat.Y.ToString() + "\t" + m_R255Pat.Z.ToString();
            r.WriteLine(line);
            line = "Green" + "\t" + m_G255Pat.X.ToString() + "\t" + m_G255Pat.Y.ToString() + "\t" + m_G255Pat.Z.ToString();
            r.WriteLine(line);
            line = "Blue" + "\t" + m_B255Pat.X.ToString() + "\t" + m_B255Pat.Y.ToString() + "\t" + m_B255Pat.Z.ToString();
            r.WriteLine(line);
            r.WriteLine();
            r.Close();
        }
        /// <summary>
        /// Overwrites pFile with one row per level showing red, green and blue XYZ side by side,
        /// followed by each named target's XYZ, weights and gains.
        /// </summary>
        public void DumpRGBXYZDB(string pFile)
        {
            string line = "";
            StreamWriter r = new StreamWriter(pFile);
            line = " " + "\t" + "X" + "\t" + "Y" + "\t" + "Z";
            r.WriteLine(line);
            for (int p = 0; p <= 255; p++)
            {
                line = "R" + p.ToString() + "\t" + m_RPat[p].X.ToString() + "\t" + m_RPat[p].Y.ToString() + "\t" + m_RPat[p].Z.ToString() +
                       "\tG" + p.ToString() + "\t" + m_GPat[p].X.ToString() + "\t" + m_GPat[p].Y.ToString() + "\t" + m_GPat[p].Z.ToString() +
                       "\tB" + p.ToString() + "\t" + m_BPat[p].X.ToString() + "\t" + m_BPat[p].Y.ToString() + "\t" + m_BPat[p].Z.ToString() + "\t";
                r.WriteLine(line);
            }
            for (int p = 0; p < CT_TarCoor.Length; p++)
            {
                if (CT_TarCoor[p].name != "")
                {
                    line = CT_TarCoor[p].name + "\t" + CT_TarCoor[p].TCord.X.ToString() + "\t" + CT_TarCoor[p].TCord.Y.ToString() + "\t" + CT_TarCoor[p].TCord.Z.ToString();
                    line += "\t" + CT_TarCoor[p].TCord.virP[0].ToString() + "\t" + CT_TarCoor[p].TCord.virP[1].ToString() + "\t" + CT_TarCoor[p].TCord.virP[2].ToString();
                    line += "\t" + CT_TarCoor[p].CT_Gain[0].ToString() + "\t" + CT_TarCoor[p].CT_Gain[1].ToString() + "\t" + CT_TarCoor[p].CT_Gain[2].ToString();
                    r.WriteLine(line);
                }
            }
            r.Close();
        }
    }
}
