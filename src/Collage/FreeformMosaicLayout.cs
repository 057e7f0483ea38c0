/*
 * Lays out a collage of freely placed pictures, each a tile with a normalized center, an integer
 * rotation in degrees and a scale, stacked in the order of the Tiles list. Generate fills the grid
 * computed by the base layout with shuffled pictures, keeps repeats of one picture apart, and then
 * shuffles the stacking order. After that, the mouse handlers select, move, rotate and scale tiles
 * directly in Tiles. HitTestCell and DrawContent size pictures by the same diagonal rule, so the
 * area that can be clicked matches the area that is drawn. PlaceToolButtons must run after the
 * selection or a tile changes, so the overlay icons and the button hit tests use current
 * positions. State round-trips through a dictionary, and border width, picture size and rotation
 * range are clamped to their Get* bounds on load.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Media.Effects;
using Newtonsoft.Json.Linq;


namespace Collage
{
    /// <summary>
    /// Unlike the grid-based layouts, the visible result is the Tiles list rather than Cells.
    /// Generate writes to Cells only as an intermediate step and then copies the filled entries
    /// into Tiles.
    /// </summary>
    class FreeformMosaicLayout : MosaicGridLayout
    {
        #region "fields"

        /// <summary>
        /// Drawing order is list order, so later tiles are painted over earlier ones. HitTestCell
        /// scans from the end so that the topmost tile wins. SelectedImagePos is an index into this
        /// list.
        /// </summary>
        public List<CellBase> Tiles = new List<CellBase>();

        /// <summary>
        /// The color of the frame painted behind each picture; it is opaque white by default.
        /// </summary>
        public Color BorderColor = Color.FromArgb(255, 255, 255, 255);

        /// <summary>
        /// The border width as a fraction of the cell diagonal, applied on every side of the
        /// picture. LoadStateDictionary clamps it to 0..0.15.
        /// </summary>
        public double BorderWidthFactor = 0.05;
        /// <summary>
        /// A multiplier on the cell diagonal that gives each picture's diagonal at Scale 1.
        /// LoadStateDictionary clamps it to 0.5..1.5.
        /// </summary>
        public double PictureSizeFactor = 1;

        /// <summary>
        /// The largest rotation magnitude in degrees for random rotations, in either direction.
        /// LoadStateDictionary clamps it to 0..70.
        /// </summary>
        public int RotationRange = 40;

        public bool ShadowEnabled = true;

        /// <summary>
        /// Shadow offsets and blur are unitless. DrawContent multiplies them by 30 px and scales
        /// them by canvas width over 2400, so the shadow keeps its proportion at any render size.
        /// </summary>
        public double ShadowOffsetX = 0.2;
        public double ShadowOffsetY = -0.2;
        public double ShadowBlurScale = 0.5;

        #endregion

        public FreeformMosaicLayout()
        {
            this.StyleName = AppConstants.FreeformLayoutName;
        }

        public double GetMinBorderWidthFactor()
        {
            return 0;
        }

        public double GetMaxBorderWidthFactor()
        {
            return 0.15;
        }

        public double GetMinPictureSizeFactor()
        {
            return 0.5;
        }

        public double GetMaxPictureSizeFactor()
        {
            return 1.5;
        }

        public int GetMinRotation()
        {
            return 0;
        }

        public int GetMaxRotation()
        {
            return 70;
        }

        /// <summary>
        /// When FillStyle is Value2 the threshold is fixed at 0.99; otherwise the base layout's
        /// OffsetLimit is passed through.
        /// </summary>
        public override double GetFillThreshold()
        {
            if (FillStyle == TripleState.Value2)
            {
                return 0.99;
            }
            else
            {
                return this.OffsetLimit;
            }            
        }

        public override int GetTargetCellCount()
        {
            return 200;
        }

        public override int CountUsedImages()
        {
            return GetUsedImageNames().Count;
        }

        /// <summary>
        /// Collects the distinct file paths of tiles that are not temporarily hidden, and is empty
        /// when NeedsGeneration is set. CountUsedImages counts this set, so a repeated picture
        /// counts once.
        /// </summary>
        public override HashSet<string> GetUsedImageNames()
        {
            HashSet<string> filepaths = new HashSet<string>();

            if (!this.NeedsGeneration)
            {
                foreach (CellBase cell in this.Tiles)
                {
                    if (!cell.IsTemporaryHidden())
                    {
                        filepaths.Add(cell.ImageName);
                    }
                }
            }            
            return filepaths;
        }

        public override int CountCells()
        {
            return this.Tiles.Count;
        }
      
        /// <summary>
        /// Returns the index in Tiles of the topmost tile whose picture rectangle contains pos, or
        /// -1 when none does. Only the picture area counts, not the border frame around it.
        /// </summary>
        public override int HitTestCell(Point pos, double width, double height)
        {
            // The cell size is derived exactly as in DrawContent: the row height comes from the
            // canvas height, and the column width is AspectRatio times that.
            double rowHeight = height / this.GridRowCount;
            double colWidth = this.AspectRatio * rowHeight;
            double cellDiagonalLength = Math.Sqrt(rowHeight * rowHeight + colWidth * colWidth);
            double cellMaxDiagonalLength = cellDiagonalLength * this.PictureSizeFactor;

            // The loop walks backwards so that overlapping tiles resolve to the one drawn last,
            // which is the one on top.
            for (int i = this.Tiles.Count - 1; i >= 0; i--)
            {
                MosaicTile cell = (MosaicTile)this.Tiles[i];

                BitmapImage image = this.GetCachedImage(cell.ImageName, false, -1);

                // The tile is drawn rotated about its center and then translated to its canvas
                // position. Inverting this group maps the canvas point into the tile's own frame,
                // where the picture is an axis-aligned rectangle centered on the origin.
                TransformGroup imgTransform = new TransformGroup();
                imgTransform.Children.Add(new RotateTransform(cell.Rotation));
                imgTransform.Children.Add(new TranslateTransform(width * cell.Position.X, height * cell.Position.Y));
                Point relPos = imgTransform.Inverse.Transform(pos);   // Transforms a point into image's local coordinate system


                // This factor gives every picture the same diagonal, cellMaxDiagonalLength,
                // whatever its aspect ratio, because sqrt(D² / (w² + h²)) = D / picture diagonal.
                // Example: row height 100, AspectRatio 1.5 and PictureSizeFactor 1 give D ≈ 180.3. A
                // 4000×3000 picture (diagonal 5000) then gets 0.0361 and is 144.2×108.2 at Scale
                // 1.
                double fitScale = Math.Sqrt(cellMaxDiagonalLength * cellMaxDiagonalLength / (image.Width * image.Width + image.Height * image.Height));
                double maxImgRelativeScale = fitScale * cell.Scale;
                double imgWidth = image.Width * maxImgRelativeScale;
                double imgHeight = image.Height * maxImgRelativeScale;

                Rect imgRect = new Rect(-0.5 * imgWidth, -0.5 * imgHeight, imgWidth, imgHeight);
                Geometry geometry = new RectangleGeometry(imgRect);
                if (geometry.FillContains(relPos))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Positions the four tool buttons in a horizontal row level with the selected tile's
        /// center, at 80, 112, 144 and 176 px from it. The row goes to the right unless the center
        /// is within 220 px of the right edge. For example, on a 1000 px canvas a center at x 850
        /// is not below 780, so the buttons are placed at 770, 738, 706 and 674. The method does
        /// nothing when no tile is selected.
        /// </summary>
        public override void PlaceToolButtons(double width, double height)
        {
            if (this.SelectedImagePos < 0)
            {
                return;
            }

            MosaicTile cell = (MosaicTile)this.Tiles[this.SelectedImagePos];
            Point center = new Point(cell.Position.X * width, cell.Position.Y * height);

            if (center.X < width - 220)
            {
                this.ScaleButtonPos = new Point(center.X + 80, center.Y - this.ScaleIcon.Height / 2);
                this.RotateButtonPos = new Point(center.X + 112, center.Y - this.RotateIcon.Height / 2);
                this.CropTranslateButtonPos = new Point(center.X + 144, center.Y - this.CropTranslateIcon.Height / 2);
                this.CropZoomButtonPos = new Point(center.X + 176, center.Y - this.CropZoomIcon.Height / 2);
            }
            else
            {
                this.ScaleButtonPos = new Point(center.X - 80, center.Y - this.ScaleIcon.Height / 2);
                this.RotateButtonPos = new Point(center.X - 112, center.Y - this.RotateIcon.Height / 2);
                this.CropTranslateButtonPos = new Point(center.X - 144, center.Y - this.CropTranslateIcon.Height / 2);
                this.CropZoomButtonPos = new Point(center.X - 176, center.Y - this.CropZoomIcon.Height / 2);
            }

        }

        #region "serialization functions"

        /// <summary>
        /// Writes the base state first and then this layout's keys. Dictionary.Add throws if a key
        /// is already present, so mosaicInfo must not already hold these keys.
        /// </summary>
        public override Dictionary<object, object> FillStateDictionary(Dictionary<object, object> mosaicInfo, bool excludeSelection)
        {
            base.FillStateDictionary(mosaicInfo, excludeSelection);
           
            mosaicInfo.Add("pscbc", AppUtilities.GetColorInfo(this.BorderColor));
            
            System.Collections.ArrayList cellInfos = new System.Collections.ArrayList();
            // Each tile saves into its own fresh dictionary, and the list keeps Tiles order, so
            // the stacking order survives a save and load.
            foreach (CellBase cell in this.Tiles)
            {
                cellInfos.Add(cell.SaveState(new Dictionary<object, object>()));
            }
            mosaicInfo.Add("pscppo", cellInfos);

            mosaicInfo.Add("psbwf", this.BorderWidthFactor);
            mosaicInfo.Add("pspsf", this.PictureSizeFactor);
            mosaicInfo.Add("psmra", this.RotationRange);
            mosaicInfo.Add("ids", this.ShadowEnabled);
            mosaicInfo.Add("sx", this.ShadowOffsetX);
            mosaicInfo.Add("sy", this.ShadowOffsetY);
            mosaicInfo.Add("sbl", this.ShadowBlurScale);

            return mosaicInfo;
        }


        /// <summary>
        /// The nested values are read as JObject and JArray, so mosaicInfo is expected to come from
        /// Newtonsoft JSON parsing. Any key that is missing leaves the current field value in
        /// place.
        /// </summary>
        public override void LoadStateDictionary(Dictionary<object, object> mosaicInfo)
        {
            base.LoadStateDictionary(mosaicInfo);           

            if (mosaicInfo.ContainsKey("pscbc"))
                this.BorderColor = AppUtilities.GetAsColor(((JObject)mosaicInfo["pscbc"]).ToObject<Dictionary<object, object>>());

            // Tiles is emptied before either branch runs, so loading replaces the stacking rather
            // than appending to it.
            this.Tiles.Clear();
            if (mosaicInfo.ContainsKey("pscppo"))
            {
                JArray cellsInfos = (JArray)mosaicInfo["pscppo"];
                if(cellsInfos != null)
                {
                    foreach (JObject cellInfo in cellsInfos)
                    {
                        // CreateCell yields a MosaicTile, whose LoadState restores the position,
                        // the rotation and, defaulting to 1, the scale.
                        CellBase cell = this.CreateCell();
                        cell.LoadState(cellInfo.ToObject<Dictionary<object, object>>());
                        Tiles.Add(cell);
                    }
                }                
            }
            else
            {
                // When no tile list is stored, the tiles are rebuilt from a list of indices under
                // the other key. Each index arrives in string form, is parsed, and is looked up in
                // Cells. Null entries are skipped.
                List<int> indices = new List<int>();
                JArray placingOrderInfo = (JArray)mosaicInfo["pscco"];
                if (placingOrderInfo != null)
                {
                    foreach (JValue v in placingOrderInfo)
                    {
                        indices.Add(int.Parse(v.ToObject<string>()));
                    }
                }
                foreach (int index in indices)
                {
                    CellBase origCell = this.Cells[index];
                    if(origCell != null)
                    {
                        Tiles.Add(origCell);
                    }                    
                }
            }
          
            // Each bounded setting is clamped even when its key is absent, so a current value
            // outside the range is also brought back within the Get* bounds.
            if (mosaicInfo.ContainsKey("psbwf"))
                this.BorderWidthFactor = Convert.ToDouble(mosaicInfo["psbwf"]);
            if (this.BorderWidthFactor < GetMinBorderWidthFactor())
                this.BorderWidthFactor = GetMinBorderWidthFactor();
            if (this.BorderWidthFactor > GetMaxBorderWidthFactor())
                this.BorderWidthFactor = GetMaxBorderWidthFactor();

            if (mosaicInfo.ContainsKey("pspsf"))
                this.PictureSizeFactor = Convert.ToDouble(mosaicInfo["pspsf"]);
            if (this.PictureSizeFactor < GetMinPictureSizeFactor())
                this.PictureSizeFactor = GetMinPictureSizeFactor();
            if (this.PictureSizeFactor > GetMaxPictureSizeFactor())
                this.PictureSizeFactor = GetMaxPictureSizeFactor();

            if (mosaicInfo.ContainsKey("psmra"))
                this.RotationRange = (int)(long)mosaicInfo["psmra"];
            if (this.RotationRange < GetMinRotation())
                this.RotationRange = GetMinRotation();
            if (this.RotationRange > GetMaxRotation())
                this.RotationRange = GetMaxRotation();

            // The shadow settings are taken as stored, with no clamping.
            if (mosaicInfo.ContainsKey("ids"))
                this.ShadowEnabled = (bool)mosaicInfo["ids"];

            if (mosaicInfo.ContainsKey("sx"))
                this.ShadowOffsetX = Convert.ToDouble(mosaicInfo["sx"]);

            if (mosaicInfo.ContainsKey("sy"))
                this.ShadowOffsetY = Convert.ToDouble(mosaicInfo["sy"]);

            if (mosaicInfo.ContainsKey("sbl"))
                this.ShadowBlurScale = Convert.ToDouble(mosaicInfo["sbl"]);            
        }

        #endregion
    

        /// <summary>
        /// After a removal the old index may point at another tile or past the end, so the
        /// selection is cleared rather than kept.
        /// </summary>
        public void DeleteSelected()
        {
            if (this.SelectedImagePos < 0)
                return;

            this.Tiles.RemoveAt(this.SelectedImagePos);
            
            this.ClearSelectedImage();          
        }

        /// <summary>
        /// Moves the selected tile to the end of Tiles, which draws it on top, and keeps the
        /// selection on it at its new index.
        /// </summary>
        public void MoveSelectedToEnd()
        {
            if (this.SelectedImagePos < 0)
                return;

            MosaicTile cell = (MosaicTile)this.Tiles[this.SelectedImagePos];
            this.Tiles.RemoveAt(this.SelectedImagePos);
            this.Tiles.Add(cell);

            this.SelectedImagePos = this.Tiles.Count - 1;            
        }

        /// <summary>
        /// Moves the selected tile to index 0, which draws it beneath all others, and keeps the
        /// selection on it.
        /// </summary>
        public void MoveSelectedToStart()
        {
            if (this.SelectedImagePos < 0)
                return;

            MosaicTile cell = (MosaicTile)this.Tiles[this.SelectedImagePos];
            this.Tiles.RemoveAt(this.SelectedImagePos);
            this.Tiles.Insert(0, cell);

            this.SelectedImagePos = 0;            
        }

        /// <summary>
        /// Returns the mean width-to-height ratio of all source pictures. Generate uses it as the
        /// cell aspect ratio. With no pictures the sum stays 0 and the result is 1.0. For example,
        /// pictures of 4:3 and 1:1 give (1.333 + 1) / 2 ≈ 1.167.
        /// </summary>
        public double GetAverageAspectRatio()
        {
            double ratioSum = 0.0;

            string filepath;
            BitmapImage image;

            for (int i = 0; i < this.ImageNames.Count; i++)
            {
                filepath = (string)this.ImageNames[i];
                image = this.GetCachedImage(filepath, false, -1);

                ratioSum += image.Width / image.Height;
            }

            if (ratioSum > 0)
            {
                return ratioSum / this.ImageNames.Count;
            }

            return 1.0;                
        }

        /// <summary>
        /// Returns an error title and message when there is no shape or there are no pictures, and
        /// null on success. On success, Cells and Tiles are rebuilt from scratch and progress is
        /// reported from 5 up to about 95.
        /// </summary>
        public override Dictionary<string, string> Generate(BackgroundWorker worker)
        {
            if (this.ShapeImage == null)
            {
                Dictionary<string, string> errorData = new Dictionary<string, string>();
                errorData[AppConstants.MosaicErrorTitleKey] = "No Shape";
                errorData[AppConstants.MosaicErrorMessageKey] = "Please select a Shape.";
                return errorData;
            }

            if (this.ImageNames.Count <= 0)
            {
                Dictionary<string, string> errorData = new Dictionary<string, string>();
                errorData[AppConstants.MosaicErrorTitleKey] = "No Pictures";
                errorData[AppConstants.MosaicErrorMessageKey] = "Please add atleast one picture";
                return errorData;
            }
  
            // The spacing depends on how many pictures exist. maxItemRadius is the neighborhood
            // size passed to IsNeighborhoodFree. For example, a spacing of 2 gives a radius of 5.
            this.DuplicateSpacing = GetRadiusForCount(this.ImageNames.Count);
            int maxItemRadius = 2 * this.DuplicateSpacing + 1;

            this.ClearSelectionIndices();
            this.Cells.Clear();
            this.Tiles.Clear();
                       
            worker.ReportProgress(5);

            double newRatio = GetAverageAspectRatio();
            // A change in the average aspect ratio changes the cell shape, so the grid is refitted
            // before the cells to fill are computed.
            if(newRatio != this.AspectRatio)
            {
                this.AspectRatio = newRatio;
                this.FitGridToCellCount(true);
            }
            
            ComputeCellsToFill(worker);

            worker.ReportProgress(10); 
                        
            // The grid grows until there are at least as many cells to fill as pictures. Progress
            // runs from 10 to 80 in proportion to how much of the initial shortfall has been
            // closed. For example, 50 pictures with 30 cells give a total of 20; at 40 cells the
            // report is 10 + 70 × 10 / 20 = 45.
            double progressStepSizeTotal = this.ImageNames.Count - this.CellsToFill.Count;

            while (this.CellsToFill.Count < this.ImageNames.Count)
            {                
                this.GrowGrid();
                this.ComputeCellsToFill(worker);

                if (this.CellsToFill.Count < this.ImageNames.Count)
                {
                    worker.ReportProgress((int)(10 + 70.0 * (progressStepSizeTotal - (this.ImageNames.Count - this.CellsToFill.Count)) / progressStepSizeTotal));
                }                
            }

            worker.ReportProgress(85);

            Dictionary<int, string> cellItemIndexToFilepath = new Dictionary<int, string>(this.GridRowCount * this.GridColumnCount);
            List<string> availableFilepaths = new List<string>();

            foreach (string origFilepath in this.ImageNames)
            {
                availableFilepaths.Add(origFilepath);
            }

            // Pictures are handed out round-robin in one shuffled order. fpsIndex carries over
            // between cells, so each picture comes around once per cycle of the list.
            List<string> filepathsPerRandomOrder = AppUtilities.Shuffle<string>(availableFilepaths);
            
            int fpsIndex = 0;
            int count = 0;

            foreach (int itemIndex in CellsToFill)
            {
                int row = GetRow(itemIndex);
                int col = GetColumn(itemIndex);

                PaletteParameters itemInfo = this.CellColors[itemIndex];

                fpsIndex = fpsIndex % filepathsPerRandomOrder.Count;
                string filepathForItem = filepathsPerRandomOrder[fpsIndex];

                // This skips ahead through the shuffled list until a picture is found that
                // IsNeighborhoodFree accepts for this row and column, given the pictures already
                // placed. This keeps identical pictures apart.
                while (!IsNeighborhoodFree(filepathForItem, row, col, cellItemIndexToFilepath, maxItemRadius))
                {
                    fpsIndex = (fpsIndex + 1) % filepathsPerRandomOrder.Count;
                    filepathForItem = filepathsPerRandomOrder[fpsIndex];
                }

                MosaicTile cell = new MosaicTile(filepathForItem);
                // A tile starts at its cell's palette center, with a random rotation within
                // RotationRange. The MosaicTile(string) constructor sets Scale to 1.
                cell.Position = itemInfo.Center;
                cell.Rotation = GetRandomRotation(this.RotationRange);
                this.Cells[itemIndex] = cell;

                // The record of assignments is what later IsNeighborhoodFree checks for nearby
                // cells compare against.
                cellItemIndexToFilepath[itemIndex] = filepathForItem;
                
                fpsIndex = (fpsIndex + 1) % filepathsPerRandomOrder.Count;

                count++;
                // Progress is reported every ten cells, moving from 85 toward 95.
                if(count % 10 == 0)
                {
                    worker.ReportProgress((int)(85 + 10.0 * ((double)count / CellsToFill.Count)));
                }
            }

            // The stacking order is shuffled separately from placement, so which tile overlaps
            // which does not follow grid order.
            List<int> stackingOrder = AppUtilities.Shuffle<int>(CellsToFill);
            foreach (int itemIndex in stackingOrder)
            {
                CellBase cell = this.Cells[itemIndex];
                if(cell != null)
                {
                    Tiles.Add(cell);
                }                    
            }

            return null;
        }

        /// <summary>
        /// Draws a new random angle for every tile in Tiles from the current RotationRange, leaving
        /// positions and scales unchanged.
        /// </summary>
        public void RandomizeRotations()
        {
            foreach (MosaicTile cell in this.Tiles)
            {
                if(cell != null)
                {
                    cell.Rotation = GetRandomRotation(this.RotationRange);
                }
            }
        }

        /// <summary>
        /// Returns 0 when maxangle is 0 or negative. Otherwise, GetRandomInt(maxangle + 1) supplies
        /// the magnitude and GetRandomSign the direction; for the default range of 40, GetRandomInt
        /// receives 41.
        /// </summary>
        public int GetRandomRotation(int maxangle)
        {
            if(maxangle > 0)
            {
                return AppUtilities.GetRandomInt(maxangle + 1) * AppUtilities.GetRandomSign();
            }

            return 0;           
        }


        /// <summary>
        /// Does nothing while NeedsGeneration is set, because in that state GetUsedImageNames and
        /// DrawContent ignore Tiles.
        /// </summary>
        public override void DropImages(Point pos, double width, double height, List<int> indices)
        {
            if (this.NeedsGeneration)
            {
                return;
            }

            foreach (int index in indices)
            {
                // CreateCell leaves Scale at 0, so Scale is set to 1 explicitly below. All dropped
                // pictures share the drop point, which is converted to fractions of the canvas
                // size.
                MosaicTile cell = (MosaicTile)this.CreateCell();
                cell.ImageName = (string)this.ImageNames[index];
                cell.Rotation = GetRandomRotation(this.RotationRange);
                cell.Position = new Point(pos.X / width, pos.Y / height); 
                cell.Scale = 1;

                this.Tiles.Add(cell);
            }

            // The last dropped tile, which is drawn on top, becomes the selection, and its tool
            // buttons are placed right away.
            this.SelectedImagePos = this.Tiles.Count - 1;
            this.PlaceToolButtons(width, height);
        }

        /// <summary>
        /// Sets the drag mode for the coming moves. A press on the scale icon gives Value12 and a
        /// press on the rotate icon gives Value11; otherwise the mode stays Value15 and the press
        /// selects or deselects by hit testing. The icon tests use PressPoint and the button
        /// positions from the last PlaceToolButtons call.
        /// </summary>
        public override void OnCanvasMouseDown(CollageRenderHost renderHost, Point pos, double width, double height, MouseButtonEventArgs e)
        {
            this.IsPanning = true;
            this.CurrentDragMode = OrdinalPosition.Value15;

            // test if user hit one of tool buttons 
            if (this.SelectedImagePos >= 0)
            {
                Rect rectangle = new Rect(this.ScaleButtonPos.X, this.ScaleButtonPos.Y, this.ScaleIcon.Width, this.ScaleIcon.Height);
                if (rectangle.Contains(this.PressPoint))
                {                    
                    this.CurrentDragMode = OrdinalPosition.Value12;
                    renderHost.Cursor = Cursors.Hand;
                }
                else
                {
                    rectangle = new Rect(this.RotateButtonPos.X, this.RotateButtonPos.Y, this.RotateIcon.Width, this.RotateIcon.Height);
                    if (rectangle.Contains(this.PressPoint))
                    {
                        this.CurrentDragMode = OrdinalPosition.Value11;
                        MosaicTile cell = (MosaicTile)this.Tiles[this.SelectedImagePos];
                        // The tile's rotation at press time, in radians, is kept in PressRotation as the
                        // base that OnCanvasMouseMove adds the swept angle to.
                        this.PressRotation = cell.GetRotationRadians();
                        renderHost.Cursor = Cursors.Hand;
                    }
                }
            }

            // Hit testing is skipped when the press started any of the four modes listed, so a
            // press on a tool button never changes the selection.
            if (this.CurrentDragMode != OrdinalPosition.Value11 && this.CurrentDragMode != OrdinalPosition.Value12 &&
                this.CurrentDragMode != OrdinalPosition.Value9 && this.CurrentDragMode != OrdinalPosition.Value10)
            {
                int hitCell = this.HitTestCell(pos, width, height);

                if (hitCell < 0)
                {                    
                    this.ClearSelectedImage();
                }
                else
                {
                    // Only single clicks change the selection. On a double click the current
                    // selection is kept as it is.
                    if (e.ClickCount == 1)
                    {
                        if (this.SelectedImagePos == hitCell && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                        {
                            // deselect 
                            this.ClearSelectedImage();
                        }
                        else
                        {
                            this.ClearSelectedItem();
                            this.SelectedImagePos = hitCell;

                            this.PlaceToolButtons(width, height);
                            renderHost.Cursor = Cursors.Hand;
                        }
                    }
                }
            }            

            // The crop center of the selected tile at press time is recorded when that tile has
            // crop settings.
            if(this.SelectedImagePos >= 0)
            {
                CellBase cell = this.Tiles[this.SelectedImagePos];
                if(cell.CropSettings != null)
                {
                    this.PressCropCenterY = cell.CropSettings.CenterY;
                }
            }
        }

        /// <summary>
        /// Changes the selected tile according to the drag mode set in OnCanvasMouseDown. Value11
        /// rotates it, Value12 scales it, and any other mode moves it. Nothing happens when no tile
        /// is selected.
        /// </summary>
        public override void OnCanvasMouseMove(CollageRenderHost renderHost, Point pos, double width, double height)
        {
            this.IsPanning = true;

            if (this.SelectedImagePos >= 0)
            {
                MosaicTile cell = (MosaicTile)this.Tiles[this.SelectedImagePos];
                if (this.CurrentDragMode == OrdinalPosition.Value11)
                {
                    Point posCenter = new Point(cell.Position.X * width, cell.Position.Y * height);

                    // The rotation comes from the press-time angle plus the angle swept between
                    // PressPoint and LastPoint around the tile center. This makes it absolute for
                    // the whole drag rather than accumulated from each move.
                    double a1 = this.GetAngle(posCenter, this.PressPoint);
                    double a2 = this.GetAngle(posCenter, this.LastPoint);

                    cell.Rotation = AppUtilities.NormalizeRotationAngle(this.PressRotation + (a1 - a2));
                }
                else if (this.CurrentDragMode == OrdinalPosition.Value12)
                {
                    Point posCenter = new Point(cell.Position.X * width, cell.Position.Y * height);

                    // Scaling is incremental: each move multiplies Scale by the ratio of the
                    // pointer's distances from the center at LastPoint and at PreviousPoint. For
                    // example, distances of 50 and 60 turn a Scale of 1 into 1.2. The result is
                    // clamped to the tile's 0.25..20 range.
                    double d1 = AppUtilities.GetDistance(posCenter, this.PreviousPoint);
                    double d2 = AppUtilities.GetDistance(posCenter, this.LastPoint);

                    double zoomFactor = cell.Scale * (d2 / d1);
                    if (zoomFactor < cell.GetMinScale())
                    {
                        zoomFactor = cell.GetMinScale();
                    }
                    if (zoomFactor > cell.GetMaxScale())
                    {
                        zoomFactor = cell.GetMaxScale();
                    }

                    cell.Scale = zoomFactor;
                }
                else
                {
                    // Pixel deltas are divided by the canvas size, because Position is normalized.
                    // For example, a 20 px move on a 1000 px wide canvas adds 0.02 to X.
                    double deltaX = (this.LastPoint.X - this.PreviousPoint.X) / width;
                    double deltaY = (this.LastPoint.Y - this.PreviousPoint.Y) / height;

                    // move by delta
                    cell.Position = new Point(cell.Position.X + deltaX, cell.Position.Y + deltaY);
                }
            }
        }

        /// <summary>
        /// Ends the drag and resets the drag mode. The tool buttons are placed again around the
        /// selected tile, which may have moved during the drag.
        /// </summary>
        public override void OnCanvasMouseUp(CollageRenderHost renderHost, Point pos, double width, double height, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.IsPanning = false;

            if (this.SelectedImagePos >= 0)
            {                
                renderHost.Cursor = Cursors.Arrow;

                this.PlaceToolButtons(width, height);                
            }

            this.CurrentDragMode = OrdinalPosition.Value15;
            this.PickerIndex = -1;
        }

        /// <summary>
        /// Nothing is drawn for final renders or when nothing is selected. During a rotate or scale
        /// drag, only the icon in use is drawn, shifted by the pointer's offset from PressPoint so
        /// that it follows the cursor. During a move drag, no icons or marker are drawn.
        /// </summary>
        public override void DrawCellOverlays(ContainerVisual visual, double width, double height, double imageY, double imageHeight, bool isFinalRender)
        {
            if (this.Tiles.Count <= 0 || this.NeedsGeneration || this.SelectedImagePos < 0 || isFinalRender)
            {
                return;
            }

            MosaicTile cell = (MosaicTile)this.Tiles[this.SelectedImagePos];
            if (!this.IsPanning || this.CurrentDragMode == OrdinalPosition.Value11 || this.CurrentDragMode == OrdinalPosition.Value12)
            {
                Point rotatePos = this.RotateButtonPos;
                if (this.IsPanning && this.CurrentDragMode == OrdinalPosition.Value11)
                {
                    rotatePos.X += this.LastPoint.X - this.PressPoint.X;
                    rotatePos.Y += this.LastPoint.Y - this.PressPoint.Y;
                }

                if (!this.IsPanning || this.CurrentDragMode == OrdinalPosition.Value11)
                {
                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        drawingContext.DrawImage(this.RotateIcon, new Rect(rotatePos.X, rotatePos.Y, this.RotateIcon.Width, this.RotateIcon.Height));
                    }
                    visual.Children.Add(drawingVisual);
                }

                Point scalePos = this.ScaleButtonPos;
                if (this.IsPanning && this.CurrentDragMode == OrdinalPosition.Value12)
                {
                    scalePos.X += this.LastPoint.X - this.PressPoint.X;
                    scalePos.Y += this.LastPoint.Y - this.PressPoint.Y;
                }

                if (!this.IsPanning || this.CurrentDragMode == OrdinalPosition.Value12)
                {
                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        drawingContext.DrawImage(this.ScaleIcon, new Rect(scalePos.X, scalePos.Y, this.ScaleIcon.Width, this.ScaleIcon.Height));
                    }
                    visual.Children.Add(drawingVisual);
                }

                // center marker of the selected cell
                {
                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        // The marker uses the same translate-then-rotate order as DrawContent, so
                        // it sits at the tile center and turns with the tile.
                        drawingContext.PushTransform(new TranslateTransform(width * cell.Position.X, height * cell.Position.Y));
                        drawingContext.PushTransform(new RotateTransform(cell.Rotation));

                        Rect rectBounds = new Rect(-this.PlusIcon.Width / 2, -this.PlusIcon.Height / 2, this.PlusIcon.Width, this.PlusIcon.Height);
                        drawingContext.DrawImage(this.PlusIcon, rectBounds);
                    }
                    visual.Children.Add(drawingVisual);
                }
            }
        }

        /// <summary>
        /// Draws only short 9 px ticks, not full lines, along the top and left edges at each row
        /// and column boundary. The column spacing is AspectRatio times the row height, matching
        /// the tile size rule.
        /// </summary>
        public override void DrawGridGuides(ContainerVisual visual, double width, double height, bool isFinalRender)
        {
            if (isFinalRender)
            {
                return;
            }

            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                double cellHeight = height / this.GridRowCount;
                double cellWidth = this.AspectRatio * cellHeight;

                Color colorARGB = Color.FromArgb(255, 170, 170, 170); //light gray
                System.Windows.Media.Pen pen = new Pen(new SolidColorBrush(colorARGB), 1);

                for (int row = 1; row <= this.GridRowCount; row++)
                {
                    drawingContext.DrawLine(pen, new Point(-1, cellHeight * row), new Point(8, cellHeight * row));
                }

                for (int col = 1; col <= this.GridColumnCount; col++)
                {
                    drawingContext.DrawLine(pen, new Point(cellWidth * col, -1), new Point(cellWidth * col, 8));
                }
            }
            visual.Children.Add(drawingVisual);
        }

        /// <summary>
        /// Nothing is drawn when the grid has no rows or columns, or while NeedsGeneration is set.
        /// Each tile gets its own DrawingVisual so that the drop shadow effect applies to every
        /// tile separately.
        /// </summary>
        public override void DrawContent(ContainerVisual visual, double width, double height, double imageY, double imageHeight, bool isFinalRender, BackgroundWorker worker, double workerTotalPercent, double workerStepPercent)
        {
            if (this.GridRowCount == 0 || this.GridColumnCount == 0)
            {
                return;
            }

            if (this.Tiles.Count > 0 && !this.NeedsGeneration)
            {
                // prepare dropshadow effect
                DropShadowEffect dropShadowEffect = null;
                double shadowOffset = 0;
                if (this.ShadowEnabled)
                {
                    dropShadowEffect = new DropShadowEffect();
                    // Shadow values are scaled by width / 2400 and by 30 px. For example, at a
                    // width of 2400 the defaults give a blur radius of 15, offsets of 6 and -6, a
                    // direction of atan2(-6, 6) = -45°, and a depth of √72 ≈ 8.49.
                    // DropShadowEffect measures Direction counterclockwise from the positive
                    // x-axis, so -45° casts the shadow down and to the right.
                    dropShadowEffect.BlurRadius = this.ShadowBlurScale * 30 * (width / 2400);
                    dropShadowEffect.Opacity = 0.7;

                    double shadowX = this.ShadowOffsetX * (width / 2400) * 30;
                    double shadowY = this.ShadowOffsetY * (width / 2400) * 30;

                    shadowOffset = Math.Max(Math.Abs(shadowX), Math.Abs(shadowY));

                    dropShadowEffect.Direction = Math.Atan2(shadowY, shadowX) * 180 / Math.PI;
                    dropShadowEffect.ShadowDepth = Math.Sqrt(shadowX * shadowX + shadowY * shadowY);

                    if (isFinalRender)
                    {
                        dropShadowEffect.RenderingBias = RenderingBias.Quality;
                    }
                    else
                    {
                        dropShadowEffect.RenderingBias = RenderingBias.Performance;
                    }
                }

                double cellHeight = height / this.GridRowCount;
                double cellWidth = this.AspectRatio * cellHeight;
                double cellDiagonalLength = Math.Sqrt(cellHeight * cellHeight + cellWidth * cellWidth);
                // Example: cell diagonal 180.3 with BorderWidthFactor 0.05 gives a 9.0 px border on
                // each side.
                double borderWidth = cellDiagonalLength * this.BorderWidthFactor;
                double cellMaxDiagonalLength = cellDiagonalLength * this.PictureSizeFactor;

                int drawnCount = 0;
                for (int i = 0; i < this.Tiles.Count; i++)
                {
                    MosaicTile cell = (MosaicTile)this.Tiles[i];
                    drawnCount++;

                    if (worker != null)
                    {
                        // Progress is reported only during final renders, once every 1 + Count /
                        // 100 tiles. For example, with 250 tiles it is reported on every third
                        // tile.
                        if (isFinalRender && (drawnCount % (1 + this.Tiles.Count / 100)) == 0)
                        {
                            worker.ReportProgress((int)(workerTotalPercent + workerStepPercent * (1.0 * drawnCount / this.Tiles.Count)));
                        }
                    }

                    // This is the vertical extent around the tile center: half the picture diagonal
                    // at the tile's scale, plus the border, plus ten times the shadow offset. Tiles
                    // lying wholly outside imageY..imageY+imageHeight (with 1 px slack) are skipped.
                    double tileBottom = height * cell.Position.Y + borderWidth + cellMaxDiagonalLength * cell.Scale / 2 + 10 * shadowOffset;
                    double tileTop = height * cell.Position.Y - borderWidth - cellMaxDiagonalLength * cell.Scale / 2 - 10 * shadowOffset;

                    if (tileBottom < imageY - 1 || tileTop > imageY + imageHeight + 1)
                    {
                        //if this cell is not within current photomosaic display bounds -> skip it                        
                        continue;
                    }

                    BitmapImage image = this.GetCachedImage(cell.ImageName, false, -1);

                    DrawingVisual drawingVisual = new DrawingVisual();
                    using (DrawingContext drawingContext = drawingVisual.RenderOpen())
                    {
                        drawingContext.PushTransform(new TranslateTransform(width * cell.Position.X, height * cell.Position.Y));
                        drawingContext.PushTransform(new RotateTransform(cell.Rotation));

                        // This is the same fit as in HitTestCell: every picture gets the same
                        // diagonal whatever its aspect ratio.
                        double fitScale = Math.Sqrt(cellMaxDiagonalLength * cellMaxDiagonalLength / (image.Width * image.Width + image.Height * image.Height));
                        double maxImgRelativeScale = fitScale * cell.Scale;
                        double imgWidth = image.Width * maxImgRelativeScale;
                        double imgHeight = image.Height * maxImgRelativeScale;

                        Rect imgRectangle = new Rect(-0.5 * imgWidth, -0.5 * imgHeight, imgWidth, imgHeight);
                        // The border rectangle is drawn first in BorderColor and the picture over
                        // it, leaving a frame borderWidth wide.
                        Rect borderRect = new Rect(imgRectangle.X - borderWidth, imgRectangle.Y - borderWidth, imgRectangle.Width + 2 * borderWidth, imgRectangle.Height + 2 * borderWidth);

                        if (borderWidth > 0)
                        {
                            //draw background
                            Geometry borderShape = new RectangleGeometry(borderRect);
                            drawingContext.DrawGeometry(new SolidColorBrush(this.BorderColor), null, borderShape);
                        }

                        // The picture is drawn inside the border rectangle after it. On screen
                        // only, the selected tile then gets a white outline with a thinner blue
                        // outline on top.
                        this.DrawImageOnContext(drawingContext, cell.ImageName, isFinalRender, false, imgRectangle, null, 1.0, 0);

                        if (!isFinalRender && this.SelectedImagePos == i)
                        {
                            //rectangle around selected                            
                            Geometry selected = new RectangleGeometry(borderRect);
                            drawingContext.DrawGeometry(null, new Pen(System.Windows.Media.Brushes.White, 2.5), selected);
                            drawingContext.DrawGeometry(null, new Pen(System.Windows.Media.Brushes.Blue, 1.5), selected);
                        }
                    }

                    if (this.ShadowEnabled)
                    {
                        drawingVisual.Effect = dropShadowEffect;
                    }

                    visual.Children.Add(drawingVisual);
                }
            }
        }      


        #region overrides

        /// <summary>
        /// Gives the base layout and DropImages MosaicTile instances, which the casts to MosaicTile
        /// throughout this class rely on.
        /// </summary>
        public override CellBase CreateCell()
        {
            return new MosaicTile();
        }

        /// <summary>
        /// Clears Tiles along with the base state, so no tile outlives a reset.
        /// </summary>
        public override void ResetAll()
        {
            base.ResetAll();

            this.Tiles.Clear();
        }
        #endregion
    }
}
