/*
 * Computes where a hit landed inside a rectangle of four corner sensors, from four readings, and
 * gives the point in millimetres and in screen pixels. SetSetting must run first: it parses the
 * JSON settings, sets default speed constants, derives the mm/pixel ratios and places the sensors
 * at the corners through DataInit. Until then FiguresStart does nothing. NewFiguresStart stores
 * the temperature and picks a path by screen size, and every path ends in FiguresStart.
 * FiguresStart turns each reading into a circle radius, grows the circles until neighbouring
 * intersections meet, and writes _temp_hit_3 and convert_point. All steps pass data through shared
 * instance fields, so the order of calls on one instance changes the results.
 */
using Newtonsoft.Json.Linq;
using System;

namespace LorraLor
{
    /// <summary>
    /// Plain 2D point; whether it holds millimetres or pixels depends on the field that stores it.
    /// </summary>
    public struct Coords
    {
        public double x;
        public double y;
        public Coords(double x, double y)//建構式
        {
            this.x = x;
            this.y = y;
        }
    }
    /// <summary>
    /// One sensor: its corner position, its circle radius r, and tick, the factor that turns a raw
    /// reading into a radius.
    /// </summary>
    public struct SensorPoint
    {
        public double x;
        public double y;
        public double r;
        public double tick;
        public SensorPoint(double x, double y, double r, double tick)
        {
            this.x = x;
            this.y = y;
            this.r = r;
            this.tick = tick;
        }
    }
    public class NewMath
    {
        //===============
        private SensorPoint[] _sensor = new SensorPoint[4];

        /// <summary>
        /// Set to 0 by DataInit and only read by RadiusRevision, where it is the base of the two
        /// diagonal checks.
        /// </summary>
        public double radius_offset_min { get; private set; }
        /// <summary>
        /// Extra length RadiusRevision adds to every circle so that paired circles reach each
        /// other; it is the start value of the growth loop in FiguresStart.
        /// </summary>
        public double radius_offset { get; private set; }

        /// <summary>
        /// Intersection points of neighbouring sensor circles at radius_offset;
        /// nodal_point_revision holds the same points after the growth loop, and the hit is taken
        /// from those.
        /// </summary>
        private Coords[] _target_nodal = new Coords[4];
        private Coords[] nodal_point_revision = new Coords[4];
        /// <summary>
        /// Raw readings in sensor order as SensorDataSet receives them.
        /// </summary>
        private double[] _data = new double[4];
        /// <summary>
        /// Distances 0-1, 1-2, 2-3 and 3-0 between consecutive intersection points; the growth loop
        /// stops once the smallest is 0.5 or less.
        /// </summary>
        private double[] point_distance = new double[4];

        //======================
        private Coords _monitor_size_mm;//顯示器大小(mm)
        private Coords _monitor_size_pixel;//顯示器大小(pixel)
        private Coords _monitor_offset_mm;//螢幕與感應器水平距離(mm)
        private Coords _const_mm2pixel;//轉換mm to pixel 常數
        private Coords _const_pixel2mm;//轉換pixel to mm 常數
        //======================
        private Coords _monitor_conter_pos;//顯示器中心
        //======================
        private Coords _sensor_size_mm;//感應器大小(mm)
        //======================

        private Coords _target;
        /// <summary>
        /// Segment intersection of the revised points, or (-1,-1) when IntersectPoint2D finds none.
        /// </summary>
        private Coords _temp_hit;
        /// <summary>
        /// Final hit in millimetres, the midpoint of _temp_hit and the box centre; Inch32Data and
        /// the back calculation read it after FiguresStart.
        /// </summary>
        public Coords _temp_hit_3;

        //============================================
        private double _v;
        /// <summary>
        /// Multiplier from the "sp" setting; each sensor's tick is its speed constant times this.
        /// </summary>
        private double _sp;
        /// <summary>
        /// Per-sensor speed constants in sensor order (index 0 is sensor 0, not reading a). The
        /// inch paths and the back calculation overwrite them.
        /// </summary>
        public double[] _dBcvs = new double[4];

        private double _s1_v;
        private double _s2_v;
        private double _s3_v;
        private double _s4_v;

        /// <summary>
        /// Hit in pixels, written by FiguresStart and shifted on the y axis by NewFiguresStart when
        /// subType is 1.
        /// </summary>
        public Coords convert_point;
        /// <summary>
        /// Pixel offset, first set from "o_mm" in SetSetting and replaced by Inch32Data on the 32
        /// path.
        /// </summary>
        public Coords convert_offset;
        //反推比較點
        private Coords _cAPoint;
        private Coords _cBPoint;
        private Coords _cCPoint;
        private Coords _cDPoint;

        /// <summary>
        /// Corner-to-hit distances from BackCalculationInternalPointsDistance; BackCalculationBcvs
        /// turns them into speeds.
        /// </summary>
        private double[] backCalculationDistance = new double[4];
        //============================================
        private bool _setcheck = false;//開始校正機申請常數資料
        //======推算轉換常數 如果 v = 0 type = 1 or 3 or 5 使用==
        private int type = 0;
        /// <summary>
        /// Last temperature given to NewFiguresStart; Inch32Data and the C*ZeroTempSpeed helpers
        /// read it.
        /// </summary>
        private double temp = 0;
        //========推算轉換常數(如果有指定常數請使用)================
        private double _dOffsetA;
        private double _dOffsetB;
        private double _dOffsetC;
        private double _dOffsetD; 
        //===============

        #region Set_Initialize
        public void SetSetting(JObject jsonData)
        {
            // Raised before any parsing so FiguresStart will run; it is raised even if a later
            // parse throws.
            _setcheck = true;
            JObject _gun_config = jsonData;

            // 如果后台没有提供默认，请满足 _dBcvs 为有值情况，避免未使用常数时计算错误
            _dBcvs[0] = 346;
            _dBcvs[1] = 346;
            _dBcvs[2] = 346;
            _dBcvs[3] = 346;
            //讀入 v 判斷
            _v = double.Parse(_gun_config["v"].ToString());
            _sp = double.Parse(_gun_config["sp"].ToString());
            type = (int)_gun_config["type"];

            //顯示器大小
            _monitor_size_mm = new Coords
            {
                x = double.Parse(_gun_config["m_mm"][0].ToString()),
                y = double.Parse(_gun_config["m_mm"][1].ToString())
            };
            //感應器大小
            _sensor_size_mm = new Coords
            {
                x = double.Parse(_gun_config["s_mm"][0].ToString()),
                y = double.Parse(_gun_config["s_mm"][1].ToString())
            };

            //感應器移動量
            _monitor_offset_mm = new Coords
            {
                x = double.Parse(_gun_config["o_mm"][0].ToString()),
                y = double.Parse(_gun_config["o_mm"][1].ToString())
            };
            //顯示器大小(pixel)
            _monitor_size_pixel = new Coords
            {
                x = double.Parse(_gun_config["m_p"][0].ToString()),
                y = double.Parse(_gun_config["m_p"][1].ToString())
            };
            //顯示器中心(pixel)
            _monitor_conter_pos = new Coords
            {
                x = double.Parse(_gun_config["m_ctp"][0].ToString()),
                y = double.Parse(_gun_config["m_ctp"][1].ToString())
            };

            //轉換常數
            _const_mm2pixel = new Coords {
                x = this._monitor_size_pixel.x / this._monitor_size_mm.x,
                y = this._monitor_size_pixel.y / this._monitor_size_mm.y
            };

            // Millimetres per pixel, the reciprocal; with the numbers above it is 0.25. Every
            // mm-to-pixel step divides by this value.
            _const_pixel2mm = new Coords {
                x = this._monitor_size_mm.x / this._monitor_size_pixel.x,
                y = this._monitor_size_mm.y / this._monitor_size_pixel.y
            };

            // Turns the o_mm offset into pixels by dividing by mm per pixel; for example 10 mm /
            // 0.25 gives 40 pixels.
            convert_offset = new Coords {
                x = _monitor_offset_mm.x / _const_pixel2mm.x,
                y = _monitor_offset_mm.y / _const_pixel2mm.y
            };

            //感應器 r 偏移量
            _s1_v = double.Parse(_gun_config["s_ofs"][0].ToString());
            _s2_v = double.Parse(_gun_config["s_ofs"][1].ToString());
            _s3_v = double.Parse(_gun_config["s_ofs"][2].ToString());
            _s4_v = double.Parse(_gun_config["s_ofs"][3].ToString());

            // The sensor rectangle size becomes the target, so the sensors sit at the corners of
            // an s_mm box.
            DataInit(_sensor_size_mm);
        }

        /// <summary>
        /// Places sensor 0 at (0,0), 1 at (0,h), 2 at (w,h) and 3 at (w,0) with w,h from s_mm, so
        /// each index shares an edge with the next. It resets radii and ticks, mirrors the corners
        /// into the comparison points, and zeroes radius_offset_min.
        /// </summary>
        private void DataInit(Coords coords)
        {
            _target.x = coords.x;
            _target.y = coords.y;

            _sensor[0].x = 0;
            _sensor[0].y = 0;
            _sensor[0].r = 0;
            _sensor[0].tick = 0;

            _cAPoint.x = 0;
            _cAPoint.y = 0;

            _sensor[1].x = 0;
            _sensor[1].y = _target.y;
            _sensor[1].r = 0;
            _sensor[1].tick = 0;

            _cBPoint.x = 0;
            _cBPoint.y = _target.y;

            _sensor[2].x = _target.x;
            _sensor[2].y = _target.y;
            _sensor[2].r = 0;
            _sensor[2].tick = 0;

            _cCPoint.x = _target.x;
            _cCPoint.y = _target.y;

            _sensor[3].x = _target.x;
            _sensor[3].y = 0;
            _sensor[3].r = 0;
            _sensor[3].tick = 0;

            _cDPoint.x = _target.x;
            _cDPoint.y = 0;

            radius_offset_min = 0;
        }
        #endregion

        //計算聲速(固定溫度)
        public void NewFiguresStart(int a, int b, int c, int d, double temp, int inch, int subType)
        {
            // Stored first because Inch32Data and the C*ZeroTempSpeed helpers read the field, not
            // the parameter.
            this.temp = temp;
            // inch 0 takes the two-pass 32 path, 1 the temperature-table 50 path, and any other
            // value a single FiguresStart.
            if (inch == 0)
            {
                Inch32Data(a, b, c, d);
            }
            else if (inch == 1)
            {
                // 50 inch 的計算方案
                Inch50Data(a, b, c, d);
            }
            else
            {
                //原方案
                FiguresStart(a, b, c, d);
                // Moves the y coordinate away from the middle of the sensor box by a fraction
                // (offset) of its distance from the middle, converted back to pixels. At temp 25
                // the offset is 0.000171*625 - 0.007862*25 + 0.102445 ≈ 0.01277. With h 300 and a
                // hit at 100 mm, (150-100)*0.01277 ≈ 0.64 mm is taken off y, so the point moves
                // further below the middle.
                if (subType == 1)
                {
                    double offset, y_Coords;
                    if (temp <= 37)
                    {
                        offset = (0.000171 * Math.Pow(temp, 2) - 0.007862 * temp + 0.102445);
                        y_Coords = (_sensor_size_mm.y * 0.5 - convert_point.y * _const_pixel2mm.y) * offset;
                        y_Coords = y_Coords / _const_pixel2mm.y;
                        convert_point.y -= y_Coords;
                    }
                    else
                    {
                        // Linear above 37 degrees; at 40 this gives 0.003*40 - 0.064 = 0.056.
                        offset = (0.003 * temp - 0.064);
                        y_Coords = (_sensor_size_mm.y * 0.5 - convert_point.y * _const_pixel2mm.y) * offset;
                        y_Coords = y_Coords / _const_pixel2mm.y;
                        convert_point.y -= y_Coords;
                    }
                }
            }
        }

        //計算聲速(32 吋)
        private void Inch32Data(int a, int b, int c, int d)
        {
            //1. 初步用原始校正機給定常數算出落點
            //2. 用落點座標反推到各感應器聲速
            //3. 用反推的聲速校正落點
            //4. 依計算出來的落點，套上不同溫度的線性函式，微調落點
            //1. 初步用原始校正機給定常數算出落點
            FiguresStart(a, b, c, d);
            //2. 用落點座標反推到各感應器聲速
            BackCalculationInternalPointsDistance();
            // Replaces all four speeds with values from each corner's distance to the first-pass
            // hit, so the second FiguresStart below uses them. For example a distance of 200 gives
            // 334.63*200^0.0054 ≈ 344.3.
            BackCalculationBcvs();
            //3. 用反推的聲速校正落點
            FiguresStart(a, b, c, d);
            //4. 依計算出來的落點，微調落點
            double offsets_X = 0, offsets_Y = 0;
            // Temperature bands are below 28, below 30, 28-33 up to and including 33, and above
            // 33. Each band picks a y offset from the hit's mm y, as a quadratic above a threshold
            // (264 or 314) or a line below it, and an x offset by whether x is under 31, over 373
            // or between. For example at 25 degrees with y 300: 0.9 - 8.13 + 20.162 ≈ 12.93 mm.
            if (temp < 28)
            {
                // Y 軸 Offset
                if (_temp_hit_3.y > 264)
                {
                    offsets_Y = 0.00001 * Math.Pow(_temp_hit_3.y, 2) - 0.0271 * _temp_hit_3.y + 20.162;
                }
                else
                {
                    offsets_Y = -0.013 * _temp_hit_3.y + 17.432;
                }
                // X 軸 Offset
                if (_temp_hit_3.x < 31)
                {
                    offsets_X = 3;
                }
                else if (_temp_hit_3.x > 373)
                {
                    offsets_X = 8;
                }
                else
                {
                    offsets_X = 7.5;
                }

            }
            else if (temp < 30)
            {
                // Y 軸 Offset
                if (_temp_hit_3.y > 264)
                {
                    offsets_Y = 0.000030 * Math.Pow(_temp_hit_3.y, 2) - 0.043 * _temp_hit_3.y + 24.172;
                }
                else
                {
                    offsets_Y = -0.0141 * _temp_hit_3.y + 18.178;
                }
                // X 軸 Offset
                if (_temp_hit_3.x < 31)
                {
                    offsets_X = 2.5;
                }
                else if (_temp_hit_3.x > 373)
                {
                    offsets_X = 3.5;
                }
                else
                {
                    offsets_X = 3.0;
                }
            }
            else if (temp <= 33)
            {
                // Y 軸 Offset
                if (_temp_hit_3.y > 314)
                {
                    offsets_Y = 0.000030 * Math.Pow(_temp_hit_3.y, 2) - 0.0463 * _temp_hit_3.y + 26.185;
                }
                else
                {
                    offsets_Y = -0.0221 * _temp_hit_3.y + 24.055;
                }
                // X 軸 Offset
                if (_temp_hit_3.x < 31)
                {
                    offsets_X = 6;
                }
                else if (_temp_hit_3.x > 373)
                {
                    offsets_X = 0.030000 * _temp_hit_3.x - 3.5900;
                }
                else
                {
                    offsets_X = 7;
                }
            }
            else
            {
                // Y 軸 Offset
                if (_temp_hit_3.y > 314)
                {
                    offsets_Y = 0.000030 * Math.Pow(_temp_hit_3.y, 2) - 0.0492 * _temp_hit_3.y + 28.196;
                }
                else
                {
                    offsets_Y = -0.029 * _temp_hit_3.y + 27.029;
                }
                // X 軸 Offset
                if (_temp_hit_3.x < 31)
                {
                    offsets_X = 4.5;
                }
                else if (_temp_hit_3.x > 373)
                {
                    offsets_X = 0.030000 * _temp_hit_3.x - 2.5900;
                }
                else
                {
                    offsets_X = 8;
                }
            }
            //mm to pixel
            convert_offset.x = offsets_X / _const_pixel2mm.x;
            convert_offset.y = offsets_Y / _const_pixel2mm.y;
        }

        // 計算聲速(50 吋)
        private void Inch50Data(int a, int b, int c, int d)
        {
            //1. 直接用不同溫度的線性函式算出各別感應計聲速
            //2. 依溫度撈出固定常數計算落點
            if (a == 0)
            {
                // Only the first zero reading, checked in the order a, b, c, d, chooses the speed
                // table. If no reading is zero, _dBcvs keeps its earlier values.
                C1ZeroTempSpeed();
            }
            else if (b == 0)
            {
                C2ZeroTempSpeed();
            }
            else if (c == 0)
            {
                C3ZeroTempSpeed();
            }
            else if (d == 0)
            {
                C4ZeroTempSpeed();
            }
            FiguresStart(a, b, c, d);
        }
        /// <summary>
        /// Sets fixed speed tables keyed on the first zero reading, then runs FiguresStart; with no
        /// zero reading the speeds stay as they were.
        /// </summary>
        private void Inch49Data(int a, int b, int c, int d)
        {
            //只用產線提供的常數計算
            if (a == 0)
            {
                _dBcvs[0] = 351;
                _dBcvs[1] = 355;
                _dBcvs[2] = 353.5;
                _dBcvs[3] = 351.5;
            }
            else if (b == 0)
            {
                _dBcvs[0] = 355;
                _dBcvs[1] = 355;
                _dBcvs[2] = 355.5;
                _dBcvs[3] = 362;
            }
            else if (c == 0)
            {
                _dBcvs[0] = 360.7;
                _dBcvs[1] = 354;
                _dBcvs[2] = 355;
                _dBcvs[3] = 355;
            }
            else if (d == 0)
            {
                _dBcvs[0] = 351;
                _dBcvs[1] = 354;
                _dBcvs[2] = 355;
                _dBcvs[3] = 352;
            }
            FiguresStart(a, b, c, d);
        }
        public void FiguresStart(int a, int b, int c, int d)
        {
            // Without SetSetting the sensor geometry and ratios are unset, so nothing is computed
            // and convert_point keeps its old value.
            if (_setcheck)
            {
                // a: = t1 LEFT  = _gun_config["s_hit"][0]
                // b: = t2 BOTTOM = _gun_config["s_hit"][1]
                // c: = t3 RIGHT = _gun_config["s_hit"][2]
                // d: = t4 TOP = _gun_config["s_hit"][3]
                // 程式中 s1 LEFT b1 TOP data[0]
                // 程式中 s2 TOP b2 RIGHT data[1]
                // 程式中 s3 RIGHT b3 BOTTOM data[2]
                // 程式中 s4 BOTTOM b4 LEFT data[3]
                // 所以參數準備如下
                this.SensorDataSet(b, a, d, c);
                // Gives a starting radius offset large enough that each edge pair of circles meets
                // before the intersections are taken.
                this.RadiusRevision();
                this.InternalNodal4Point(_target_nodal, this.radius_offset);
                this.InternalPointsDistance(_target_nodal);

                #region
                double min_distance = 0;
                double _offset = 0;
                double adj_radius = 0;
                int each_count = 0;
                bool check = true;
                _offset = this.radius_offset;
                // Grows every radius until the four intersection points nearly coincide. The step
                // follows the smallest gap: over 5 it is gap/5 (12 gives 2.4), then 1.5, 1.0, 0.5
                // and 0.1. The loop ends when the gap is 0.5 or less, or after 50 steps.
                while (check)
                {
                    // The first pass reads distances of _target_nodal; later passes read those of
                    // nodal_point_revision.
                    if (point_distance[0] < point_distance[1])
                    {
                        min_distance = point_distance[0];
                    }
                    else
                    {
                        min_distance = point_distance[1];
                    }
                    if (point_distance[2] < min_distance)
                        min_distance = point_distance[2];
                    if (point_distance[3] < min_distance)
                        min_distance = point_distance[3];

                    if (min_distance > 0.5)
                    {
                        each_count++;
                        if (min_distance > 5)
                        {
                            adj_radius = min_distance / 5;
                        }
                        else if (min_distance > 3)
                        {
                            adj_radius = 1.5;
                        }
                        else if (min_distance > 2)
                        {
                            adj_radius = 1.0;
                        }
                        else if (min_distance > 1)
                        {
                            adj_radius = 0.5;
                        }
                        else
                        {
                            adj_radius = 0.1;
                        }
                        _offset += adj_radius;
                        InternalNodal4Point(nodal_point_revision, _offset);
                        InternalPointsDistance(nodal_point_revision);
                        if (each_count >= 50)
                            check = false;
                    }
                    else
                    {
                        check = false;
                        // If the first check already passes, nodal_point_revision is filled here
                        // at the starting offset, so the hit below never reads stale points.
                        if (each_count == 0)
                        {
                            InternalNodal4Point(nodal_point_revision, _offset);
                            InternalPointsDistance(nodal_point_revision);
                        }
                    }
                }
                #endregion

                #region
                // Tries the diagonals 0-2 and 1-3 first. On (-1,-1) it tries the pairings 0-1 with
                // 2-3 and then 0-3 with 2-1; the second check uses a negative test, which also
                // catches the sentinel.
                this._temp_hit = this.IntersectPoint2D(nodal_point_revision[0], nodal_point_revision[2], nodal_point_revision[1], nodal_point_revision[3]);
                if (_temp_hit.x == -1 && _temp_hit.y == -1)
                {
                    this._temp_hit = this.IntersectPoint2D(nodal_point_revision[0], nodal_point_revision[1], nodal_point_revision[2], nodal_point_revision[3]);
                    if (_temp_hit.x < 0 || _temp_hit.y < 0)
                        this._temp_hit = this.IntersectPoint2D(nodal_point_revision[0], nodal_point_revision[3], nodal_point_revision[2], nodal_point_revision[1]);
                }
                // est is the centre of the box around the four revised points.
                Coords est = this.EstimatePoint(nodal_point_revision[0], nodal_point_revision[1], nodal_point_revision[2], nodal_point_revision[3]);
                // Passing each point twice makes EstimatePoint return the midpoint of the two; for
                // example (100,200) and (110,190) give (105,195).
                _temp_hit_3 = EstimatePoint(_temp_hit, _temp_hit, est, est);
                // mm divided by mm per pixel gives pixels.
                convert_point = new Coords
                {
                    x = _temp_hit_3.x / _const_pixel2mm.x,
                    y = _temp_hit_3.y / _const_pixel2mm.y
                };
                #endregion
            }
        }

        #region SetDataSet

        /// <summary>
        /// tick = speed × sp and r = tick × reading. For example speed 346, sp 0.001 and reading
        /// 500 give tick 0.346 and r 173, in the same units as the corner positions.
        /// </summary>
        private void SensorDataSet(int s1, int s2, int s3, int s4)
        {
            _sensor[0].tick = _dBcvs[0] * this._sp;
            _sensor[1].tick = _dBcvs[1] * this._sp;
            _sensor[2].tick = _dBcvs[2] * this._sp;
            _sensor[3].tick = _dBcvs[3] * this._sp;

            _sensor[0].r = _sensor[0].tick * s1;
            _sensor[1].r = _sensor[1].tick * s2;
            _sensor[2].r = _sensor[2].tick * s3;
            _sensor[3].r = _sensor[3].tick * s4;

            _data[0] = s1;
            _data[1] = s2;
            _data[2] = s3;
            _data[3] = s4;
        }
        /// <summary>
        /// Lengthens each radius by 0.00003r² + 0.0013r - 0.0593, floored at 0. For example r 100
        /// gets 0.3 + 0.13 - 0.0593 ≈ 0.37 more.
        /// </summary>
        private void SensorRevistion()
        {
            double d1, d2, d3, d4;
            double s1 = _sensor[0].r;
            double s2 = _sensor[1].r;
            double s3 = _sensor[2].r;
            double s4 = _sensor[3].r;

            d1 = 0.00003 * s1 * s1;
            d2 = 0.00003 * s2 * s2;
            d3 = 0.00003 * s3 * s3;
            d4 = 0.00003 * s4 * s4;

            d1 = d1 + s1 * 0.0013 - 0.0593;
            d2 = d2 + s2 * 0.0013 - 0.0593;
            d3 = d3 + s3 * 0.0013 - 0.0593;
            d4 = d4 + s4 * 0.0013 - 0.0593;

            if (d1 < 0) d1 = 0;
            if (d2 < 0) d2 = 0;
            if (d3 < 0) d3 = 0;
            if (d4 < 0) d4 = 0;

            _sensor[0].r = s1 + d1;
            _sensor[1].r = s2 + d2;
            _sensor[2].r = s3 + d3;
            _sensor[3].r = s4 + d4;
        }
        #endregion

        #region RadiusRevision
        /// <summary>
        /// check_a to check_d are the gaps left between the two circles on each edge: left (0,1),
        /// right (2,3), top (1,2) and bottom (3,0). A positive gap means they do not touch. The
        /// largest gap is split over both circles plus 0.01. For example h 300 with both radii 140
        /// gives a gap of 20, an offset of 10.01, and radii summing to 300.02.
        /// </summary>
        private void RadiusRevision()
        {
            //感應器交錯位置校正
            double check_1;                                       //存在最終修正值
            double check_a = _target.y - (_sensor[1].r + _sensor[0].r);       //垂直搜尋目標中位
            double check_b = _target.y - (_sensor[2].r + _sensor[3].r);       //垂直搜尋研磨中位
            double check_c = _target.x - (_sensor[2].r + _sensor[1].r);       //水平搜尋目標中位
            double check_d = _target.x - (_sensor[3].r + _sensor[0].r);       //水平搜尋研磨中位
            double check_e = this.radius_offset_min - (_sensor[0].r + _sensor[2].r); //斜面修正
            double check_f = this.radius_offset_min - (_sensor[1].r + _sensor[3].r); //斜面修正

            if (check_a > check_c)
            {
                check_1 = check_a;
            }
            else
            {
                check_1 = check_c;
            }

            if (check_b > check_1)
            {
                check_1 = check_b;
            }

            if (check_d > check_1)
            {
                check_1 = check_d;
            }

            if (check_e > check_1)
            {
                check_1 = check_e;
            }

            if (check_f > check_1)
            {
                check_1 = check_f;
            }

            if (check_1 > 0)
            {
                this.radius_offset = check_1 / 2 + 0.01;
            }
            else
            {
                this.radius_offset = 0.0;
            }
            //感應器交錯位置校正

        }
        #endregion

        #region InternalNodal
        /// <summary>
        /// Each entry is the inner intersection of one edge pair: 0-1, 1-2, 2-3 and 3-0, all with
        /// the same added radius r.
        /// </summary>
        private void InternalNodal4Point(Coords[] coords, double r)
        {
            coords[0] = this.NodalPoint(0, 1, 0, r);
            coords[1] = this.NodalPoint(1, 2, 1, r);
            coords[2] = this.NodalPoint(2, 3, 2, r);
            coords[3] = this.NodalPoint(3, 0, 3, r);
        }
        /// <summary>
        /// Circle-circle intersection of sensors a and b, each radius increased by d. k is the
        /// distance from a to the chord's foot, and the square root gives half the chord. Math.Abs
        /// keeps it real when the circles do not meet. For example sensors (0,0) and (0,300) with
        /// radius 200 give k 150, half chord ≈132.3, and candidates (±132.3,150).
        /// </summary>
        private Coords NodalPoint(int a, int b, int c, double d)
        {
            double p, q, k, _distance;
            double x1, x2, y1, y2, x3, y3;
            p = _sensor[b].x - _sensor[a].x;
            q = _sensor[b].y - _sensor[a].y;

            _distance = Math.Sqrt(p * p + q * q);//兩感應器間的直線距離

            double r1 = (_sensor[a].r + d) * (_sensor[a].r + d);
            double r2 = (_sensor[b].r + d) * (_sensor[b].r + d);

            k = (_distance * _distance + r1 - r2) / (2 * _distance);
            x1 = (_sensor[a].x + p * k / _distance + q / _distance * Math.Sqrt(Math.Abs(r1 - k * k)));
            y1 = (_sensor[a].y + q * k / _distance - p / _distance * Math.Sqrt(Math.Abs(r1 - k * k)));
            x2 = (_sensor[a].x + p * k / _distance - q / _distance * Math.Sqrt(Math.Abs(r1 - k * k)));
            y2 = (_sensor[a].y + q * k / _distance + p / _distance * Math.Sqrt(Math.Abs(r1 - k * k)));


            // Keeps the candidate inside the box for each edge: larger x on the x=0 edge (c 0),
            // smaller y on the y=h edge (c 1), smaller x on the x=w edge (c 2), and larger y on
            // the y=0 edge (c 3).
            if (c == 0)
            {
                if (x1 >= x2)
                {
                    x3 = x1;
                    y3 = y1;
                }
                else
                {
                    x3 = x2;
                    y3 = y2;
                }
            }
            else if (c == 1)
            {

                if (y1 >= y2)
                {
                    x3 = x2;
                    y3 = y2;
                }
                else
                {
                    x3 = x1;
                    y3 = y1;
                }
            }
            else if (c == 2)
            {
                if (x1 >= x2)
                {
                    x3 = x2;
                    y3 = y2;
                }
                else
                {
                    x3 = x1;
                    y3 = y1;
                }
            }
            else
            {
                if (y1 >= y2)
                {
                    x3 = x1;
                    y3 = y1;
                }
                else
                {
                    x3 = x2;
                    y3 = y2;
                }
            }
            return new Coords(x3, y3);
        }

        #endregion
        #region InternalPoints
        private void InternalPointsDistance(Coords[] coords)
        {
            this.point_distance[0] = this.PointsDistance(coords[0], coords[1]);
            this.point_distance[1] = this.PointsDistance(coords[1], coords[2]);
            this.point_distance[2] = this.PointsDistance(coords[2], coords[3]);
            this.point_distance[3] = this.PointsDistance(coords[3], coords[0]);
        }

        private double PointsDistance(Coords a, Coords b)
        {
            double y, x;
            x = b.x - a.x;
            y = b.y - a.y;
            return Math.Sqrt(x * x + y * y);
        }
        #endregion
        #region IntersectPoint2D
        /// <summary>
        /// Intersection of segments ab and cd. r and s are the positions along each segment and
        /// must both lie in [0,1]. Parallel segments or an intersection beyond either end give
        /// (-1,-1). For example (0,0)-(2,2) and (0,2)-(2,0) give mx -8, r 0.5 and the point (1,1).
        /// </summary>
        private Coords IntersectPoint2D(Coords a, Coords b, Coords c, Coords d)
        {
            Coords _temp_Coo = new Coords();
            double mx, r, s;

            mx = (d.y - c.y) * (b.x - a.x) - (d.x - c.x) * (b.y - a.y);  // 分母
            if (mx == 0)
            {
                #region 無交點
                _temp_Coo.x = -1;
                _temp_Coo.y = -1;
                return _temp_Coo;
                #endregion
            }
            else
            {
                double mr = (d.x - c.x) * (a.y - c.y) - (d.y - c.y) * (a.x - c.x);      // 分子r 
                double ms = (b.x - a.x) * (a.y - c.y) - (b.y - a.y) * (a.x - c.x);      // 分子s

                r = mr / mx;
                s = ms / mx;
                if (r < 0 || r > 1 || s < 0 || s > 1)
                {
                    #region 無交點
                    _temp_Coo.x = -1;
                    _temp_Coo.y = -1;
                    return _temp_Coo;
                    #endregion
                }
                else
                {
                    if (mr == 0 && ms == 0)
                    {
                        #region 無交點
                        _temp_Coo.x = -1;
                        _temp_Coo.y = -1;
                        return _temp_Coo;
                        #endregion
                    }
                    else
                    {
                        _temp_Coo.x = a.x + r * (b.x - a.x);    // 交點
                        _temp_Coo.y = a.y + r * (b.y - a.y);
                        return _temp_Coo;
                    }
                }

            }
        }
        #endregion
        #region EstimatePoint
        //計算落點
        private Coords EstimatePoint(Coords a, Coords b, Coords c, Coords d)
        {
            // Returns the centre of the bounding box of the four points, since max - (max - min)/2
            // equals (max + min)/2. For example x values 10, 20, 30 and 40 give 25.
            double tmp_p;
            tmp_p = a.x;
            if (tmp_p > b.x) tmp_p = b.x;
            if (tmp_p > c.x) tmp_p = c.x;
            if (tmp_p > d.x) tmp_p = d.x;
            double max_x = a.x;     //x 最大
            if (max_x < b.x) max_x = b.x;
            if (max_x < c.x) max_x = c.x;
            if (max_x < d.x) max_x = d.x;

            Coords tmp_Coords = new Coords();

            tmp_Coords.x = max_x - (max_x - tmp_p) / 2;

            tmp_p = a.y;
            if (tmp_p > b.y) tmp_p = b.y;
            if (tmp_p > c.y) tmp_p = c.y;
            if (tmp_p > d.y) tmp_p = d.y;

            double max_y = a.y;
            if (max_y < b.y) max_y = b.y;
            if (max_y < c.y) max_y = c.y;
            if (max_y < d.y) max_y = d.y;

            tmp_Coords.y = max_y - (max_y - tmp_p) / 2;

            return tmp_Coords;
        }
        #endregion
        #region BackCalculateVcv

        //反推測點距離
        public void BackCalculationInternalPointsDistance()
        {
            // Needs a prior FiguresStart, since it measures from each corner to the current
            // _temp_hit_3 in millimetres.
            this.backCalculationDistance[0] = this.PointsDistance(_cAPoint, _temp_hit_3);
            this.backCalculationDistance[1] = this.PointsDistance(_cBPoint, _temp_hit_3);
            this.backCalculationDistance[2] = this.PointsDistance(_cCPoint, _temp_hit_3);
            this.backCalculationDistance[3] = this.PointsDistance(_cDPoint, _temp_hit_3);
        }

        //反推聲速
        public void BackCalculationBcvs()
        {
            // Reads the distances stored by the call above, so that call must come first. A
            // distance of 0 makes Math.Pow return 0 and the speed 0.
            for (int i = 0; i < 4; i++)
            {
                _dBcvs[i] = NewSoundSpeedCheckTestCode(backCalculationDistance[i]);
            }
        }
        #endregion
        #region BackCalculate

        private double BackCalculationShort(double d)
        {
            // Horner form of 0.0064d² - 2.235d + 568.93; d 100 gives 409.43.
            return (0.0064 * d - 2.235) * d + 568.93;
        }

        private double BackCalculationLong(double d)
        {
            // Cubic in Horner form; d 100 gives -0.7 + 10 - 46.75 + 436 = 398.55.
            return ((-0.0000007 * d + 0.001) * d - 0.4675) * d + 436;
        }

        private double NewSoundSpeedCheckTestCode(double d)
        {
            // Power law that barely changes with distance: d 1 gives 334.63 and d 200 gives about
            // 344.3.
            return 334.63 * Math.Pow(d, 0.0054);
        }

        private double NewSoundSpeedTempCheckTestCode(double d)
        {
            // Steeper power law; d 100 gives about 273.77 × 1.455 ≈ 398.4.
            return 273.77 * Math.Pow(d, 0.0815);
        }
        #endregion


        public double[] TestCode_c(int x,int y)
        {
            // Pixel coordinates to millimetres; at 0.25 mm per pixel, (400,200) becomes (100,50).
            return new double[2] { x * _const_pixel2mm.x, y * _const_pixel2mm.y };
        }

        #region CASE Code
        /// <summary>
        /// Quadratics in the stored temperature set two speeds, and the other two are fixed. At 25
        /// degrees index 0 becomes -3.81 + 19.58 + 332.56 ≈ 348.32.
        /// </summary>
        private void C1ZeroTempSpeed()
        {
            // 除非未來有用感測器校正的方式做調整，否則第四個感測器要先寫死
            // 統一用方形最小值 355
            _dBcvs[1] = 355;
            _dBcvs[0] = -0.0061 * (temp * temp) + 0.7830 * temp + 332.5600;
            _dBcvs[3] = -0.0256 * (temp * temp) + 2.0768 * temp + 312.3400;
            _dBcvs[2] = 348;

        }
        /// <summary>
        /// Index 0 is fixed at 355 and the other three follow their own temperature quadratic.
        /// </summary>
        private void C2ZeroTempSpeed()
        {
            _dBcvs[1] = -0.0083 * (temp * temp) + 0.7377 * temp + 340.9600;
            _dBcvs[0] = 355;
            _dBcvs[3] = -0.0063 * (temp * temp) + 0.6240 * temp + 340.6200;
            _dBcvs[2] = -0.0174 * (temp * temp) + 1.4490 * temp + 326.6600;

        }
        /// <summary>
        /// Indices 0 and 3 are fixed; 1 and 2 use quadratics with nearly equal terms.
        /// </summary>
        private void C3ZeroTempSpeed()
        {
            _dBcvs[1] = -0.0214 * (temp * temp) + 1.6685 * temp + 323.4600;
            _dBcvs[0] = 353;
            _dBcvs[3] = 355;
            _dBcvs[2] = -0.0214 * (temp * temp) + 1.7077 * temp + 322.9500;

        }
        /// <summary>
        /// Three indices share one quadratic, which at 25 degrees gives 28.81 - 55.94 + 373.62 ≈
        /// 346.49; index 2 is fixed at 355.
        /// </summary>
        private void C4ZeroTempSpeed()
        {
            _dBcvs[1] = 0.0461 * (temp * temp) - 2.2376 * temp + 373.6200;
            _dBcvs[0] = 0.0461 * (temp * temp) - 2.2376 * temp + 373.6200;
            _dBcvs[3] = 0.0461 * (temp * temp) - 2.2376 * temp + 373.6200;
            _dBcvs[2] = 355;
        }
        #endregion

        /// <summary>
        /// Only stores the four values in the _dOffset fields.
        /// </summary>
        public void SetSpeedOffset(double a, double b, double c, double d)
        {
            _dOffsetA = a; 
            _dOffsetB = b; 
            _dOffsetC = c; 
            _dOffsetD = d;
        }

    }
}
