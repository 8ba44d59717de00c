/*
 * Shows an answer image in a window where the user zooms, pans, draws a correct-answer rectangle
 * and sees target points as dots, with all edits kept as pending values on a
 * TargetResultsViewModel. Mouse handlers on the image and its grid change the current translate
 * and scale transforms or the pending regions. RedrawLayout animates the image from the previous
 * transform to the current one. ResetCorrectAnswerRegions and UpdateTargetPointsTransform then
 * redraw the region overlay and the dots in the new image space. Property-change notifications
 * from the model trigger those redraws, and a graded event from the model's grandparent closes the
 * window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.Windows.Ink;
using System.ComponentModel;
using System.Windows.Documents;

namespace Reef {
    /// <summary>
    /// Interaction logic for PollingGradeTargetQuestionWindow.xaml
    /// </summary>
    public partial class PollingGradeTargetQuestionWindow : Window{
        /// <summary>
        /// Each zoom-in click multiplies both scale axes by this factor, and each zoom-out click
        /// divides them by it; at 1.0, one click in gives 1.4 and one click out gives about 0.714.
        /// </summary>
        private const double scaleFactor = 1.4;

        /// <summary>
        /// The setter moves the old value into prevTranslation before replacing it, so RedrawLayout
        /// can animate from the last translation to the new one. Every assignment therefore shifts
        /// the animation start point, including each pan move.
        /// </summary>
        private TranslateTransform CurrentTranslation
        {
            get
            {
                return this.currentTranslation;
            }
            set
            {
                this.prevTranslation = this.currentTranslation;
                this.currentTranslation = value;
            }
        }

        /// <summary>
        /// Like CurrentTranslation, the setter keeps the old value in prevScale for the animation
        /// start. It also clamps both axes of the incoming object to at least 0.25: zooming out
        /// from 0.3 gives 0.3 / 1.4 ≈ 0.214, which is stored as 0.25.
        /// </summary>
        private ScaleTransform CurrentScale
        {
            get
            {
                return this.currentScale;
            }
            set
            {
                this.prevScale = this.currentScale;
                // The clamp writes to the ScaleTransform passed in, so the caller's object is
                // changed and then kept as the current scale.
                value.ScaleX = Math.Max(0.25, value.ScaleX);
                value.ScaleY = Math.Max(0.25, value.ScaleY);
                this.currentScale = value;
            }
        }

        /// <summary>
        /// Returns null when the DataContext is not a TargetResultsViewModel. Most handlers
        /// dereference it without a check, so they rely on the context set in the constructor.
        /// </summary>
        private TargetResultsViewModel MyContext
        {
            get
            {
                return this.DataContext as TargetResultsViewModel;
            }
        }
        
        /// <summary>
        /// The previous and current transforms start at the identity (no offset, scale 1), so the
        /// first redraw animates from the untransformed image.
        /// </summary>
        private TranslateTransform prevTranslation = new TranslateTransform(0,0);
        private TranslateTransform currentTranslation = new TranslateTransform(0, 0);

        private ScaleTransform prevScale = new ScaleTransform(1, 1);
        private ScaleTransform currentScale = new ScaleTransform(1,1);

        /// <summary>
        /// Holds the translation at the start of a pan drag. During the drag, the region overlay is
        /// shifted by the difference from this value instead of being rebuilt on every move.
        /// </summary>
        private TranslateTransform PanStartTranslation;

        /// <summary>
        /// Takes the child target-results model of the results window's model as its context. It
        /// then seeds the pending target points and regions from the selected question's answer
        /// adapter.
        /// </summary>
        public PollingGradeTargetQuestionWindow(ResultsWindowViewModel model)
        {
            InitializeComponent();
            // This assignment must come before the next lines because MyContext reads the
            // DataContext; any handler hooked to data-context changes also runs here.
            this.DataContext = model.ChildTargetResultsModel;
            // Clearing DataContext on close unhooks the models' handlers through OnDataContextChanged.
            this.Closed += (sender, e) => this.DataContext = null;
            // The target points are assigned directly, but the regions below are copied into a new
            // list, so replacing pending regions never alters the adapter's own list.
            MyContext.PendingTargetPoints = MyContext.ParentModel.SelectedQuestionAnswerAdapter.TargetPoints;
            MyContext.PendingCorrectAnswerRegions = new List<REEF_Geometry>(MyContext.ParentModel.SelectedQuestionAnswerAdapter.CorrectAnswerRegions);
        }

        #region Event Handlers
        /// <summary>
        /// Moves both subscriptions from the old model to the new one. The graded event lives two
        /// ParentModel levels up and is wired only when both levels exist. Setting DataContext to
        /// null on close runs just the unhook half.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TargetResultsViewModel oldModel = (TargetResultsViewModel)e.OldValue;
            TargetResultsViewModel newModel = (TargetResultsViewModel)e.NewValue;

            if (oldModel != null)
            {
                if (oldModel.ParentModel != null && oldModel.ParentModel.ParentModel != null)
                {
                    oldModel.ParentModel.ParentModel.TargetQuestionGradedEvent -= ParentModel_TargetQuestionGradedEvent;
                }
                oldModel.PropertyChanged -= MyContext_PropertyChanged;
            }

            if (newModel != null)
            {
                if (newModel.ParentModel != null && newModel.ParentModel.ParentModel != null)
                {
                    newModel.ParentModel.ParentModel.TargetQuestionGradedEvent += ParentModel_TargetQuestionGradedEvent;
                }
                newModel.PropertyChanged += MyContext_PropertyChanged;
            }
        }

        /// <summary>
        /// Closes the window as soon as the grandparent model reports that the target question was
        /// graded.
        /// </summary>
        private void ParentModel_TargetQuestionGradedEvent()
        {
            this.Close();
        }

        /// <summary>
        /// Matches on property-name strings, so a rename in the view model breaks the redraw. A new
        /// regions list rebuilds the overlay, and a new adapter list resyncs the dots.
        /// </summary>
        private void MyContext_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PendingCorrectAnswerRegions")
            {
                ResetCorrectAnswerRegions();
            }
            else if (e.PropertyName == "PendingTargetPointAdapterList")
            {
                ResetTargetPoints();
            }
        }

        /// <summary>
        /// Closes without copying pending values anywhere; the closed handler then clears the
        /// DataContext.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Dot positions and region geometry are computed from the image's ActualWidth and
        /// ActualHeight, so both are recomputed whenever the image size changes.
        /// </summary>
        private void answerImage_SizeChanged(object sender, SizeChangedEventArgs e){
            UpdateTargetPointsTransform();
            ResetCorrectAnswerRegions();
        }

        #region Mouse Events
        /// <summary>
        /// Starts a rubber-band rectangle only in square-select mode when no drag is already
        /// running. The start point is clamped into the image bounds, and the mouse is captured so
        /// the move and up events still arrive outside the image.
        /// </summary>
        private void answerImage_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(sender as UIElement);

            //Bound point within the image
            if (MyContext.SquareSelectMode && !MyContext.DrawRegionInProgress)
            {
                p.X = Math.Min(answerImage.ActualWidth, Math.Max(0, p.X));
                p.Y = Math.Min(answerImage.ActualHeight, Math.Max(0, p.Y));
                MyContext.DrawRegionInProgress = true;
                MyContext.StartDrawPoint = p;
                answerImage.CaptureMouse();

                // Assigning an empty list raises the change notification, which clears the
                // existing regions and overlay before the new rectangle is drawn.
                MyContext.PendingCorrectAnswerRegions = new List<REEF_Geometry>();
            }
        }
        
        /// <summary>
        /// While a square-select drag runs, each move builds one rectangle from the stored start to
        /// the clamped current point and replaces all pending regions with it.
        /// </summary>
        private void answerImage_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Point p = e.GetPosition(sender as UIElement);

            if (MyContext.SquareSelectMode && MyContext.DrawRegionInProgress)
            {
                p.X = Math.Min(answerImage.ActualWidth, Math.Max(0, p.X));
                p.Y = Math.Min(answerImage.ActualHeight, Math.Max(0, p.Y));

                // Rect built from two points normalises the corners, so dragging up or left from
                // the start still gives a positive width and height.
                Rect rect = new Rect(MyContext.StartDrawPoint, p);

                var correctAnswerRegions = new List<REEF_Geometry>();
                RectangleGeometry rectGeom = new RectangleGeometry(rect);
                // The rectangle is converted against the image's actual size before being stored,
                // and the stored form is what ResetCorrectAnswerRegions later turns back into
                // screen geometry.
                correctAnswerRegions.Add(
                    TargetQuestionUIHelper.MakeConvertedReefGeometry(rectGeom, answerImage.ActualWidth, answerImage.ActualHeight));
                MyContext.PendingCorrectAnswerRegions = correctAnswerRegions;
            }
        }

        /// <summary>
        /// Ends the drag and releases capture. The final redraw runs with DrawRegionInProgress
        /// false, so the region adorners are shown again.
        /// </summary>
        private void answerImage_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(sender as UIElement);

            if (MyContext.SquareSelectMode && MyContext.DrawRegionInProgress)
            {
                MyContext.DrawRegionInProgress = false;

                answerImage.ReleaseMouseCapture();
                ResetCorrectAnswerRegions();
            }

        }

        /// <summary>
        /// The grid handles zoom and pan, depending on the model's mode flags. Zoom captures the
        /// mouse here, and the capture is released only when the zoom animation completes in
        /// TransXAnim_Completed.
        /// </summary>
        private void answerGrid_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e){
            Grid grid = sender as Grid;
            Point p = e.GetPosition(grid);

            if (MyContext.ZoomInMode){
                // The translation is set before the scale because it divides by the old scale.
                // Example: grid 800 wide, click at x = 600, scale 1, translation 0 gives X = 0 -
                // (600 - 400) / 1 = -200, which moves the clicked spot toward the grid centre.
                CurrentTranslation = new TranslateTransform(CurrentTranslation.X - (p.X - grid.ActualWidth / 2) / CurrentScale.ScaleX, CurrentTranslation.Y - (p.Y - grid.ActualHeight / 2) / CurrentScale.ScaleY);
                CurrentScale = new ScaleTransform(CurrentScale.ScaleX * scaleFactor, CurrentScale.ScaleY * scaleFactor);
                
                grid.CaptureMouse();
                RedrawLayoutDelayed();
            }
            else if (MyContext.ZoomOutMode){
                CurrentTranslation = new TranslateTransform(CurrentTranslation.X - (p.X - grid.ActualWidth / 2) / CurrentScale.ScaleX, CurrentTranslation.Y - (p.Y - grid.ActualHeight / 2) / CurrentScale.ScaleY);
                // The Math.Max(0, ...) here is followed by the setter's own floor of 0.25, so the
                // stored scale never drops below 0.25.
                CurrentScale = new ScaleTransform(Math.Max(0, CurrentScale.ScaleX / scaleFactor), Math.Max(0, CurrentScale.ScaleY / scaleFactor));
                
                grid.CaptureMouse();
                RedrawLayoutDelayed();
            }
            else if (MyContext.PanMode){
                // Stores the press point in unscaled units minus the current translation. Example:
                // scale 2, press at x = 100, translation 10 gives StartPanPoint.X = 50 - 10 = 40.
                p.X = p.X / CurrentScale.ScaleX - CurrentTranslation.X;
                p.Y = p.Y / CurrentScale.ScaleY - CurrentTranslation.Y;
                MyContext.StartPanPoint = p;
                PanStartTranslation = new TranslateTransform(CurrentTranslation.X, CurrentTranslation.Y);
                MyContext.PanInProgress = true;
                
                grid.CaptureMouse();
            }
            else{
                e.Handled = false;  // Allow another handler to handle the mouse down event
            }
        }
        
        /// <summary>
        /// Sets the translation to the pointer's unscaled position minus StartPanPoint, which
        /// equals the start translation plus the drag distance divided by the scale. Continuing the
        /// example, moving to x = 160 gives 80 - 40 = 40, which is 10 + 60 / 2.
        /// </summary>
        private void answerGrid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e){
            Point p = e.GetPosition(sender as UIElement);
            
            if (MyContext.PanMode && MyContext.PanInProgress)
            {
                p.X = p.X / CurrentScale.ScaleX;
                p.Y = p.Y / CurrentScale.ScaleY;
                CurrentTranslation = new TranslateTransform(p.X - MyContext.StartPanPoint.X, p.Y - MyContext.StartPanPoint.Y);
                // The region layer is not rebuilt during the drag. It is offset by the translation
                // change times the scale, which is the on-screen drag distance (60 px in the
                // example), so it follows the image.
                targetAnswerRegion.RenderTransform = new TranslateTransform(((CurrentTranslation.X - PanStartTranslation.X) * (CurrentScale.ScaleX)), ((CurrentTranslation.Y - PanStartTranslation.Y) * (CurrentScale.ScaleY)));
                // A zero-length animation applies the new translation at once, so each move is
                // shown without easing.
                RedrawLayoutImmediate();
            }
            else{
                e.Handled = false;  // Allow another handler to handle mouse move event  
            }
        }
        
        /// <summary>
        /// On release, the temporary overlay offset is cleared and the layout is applied
        /// immediately. Dots and regions are then rebuilt against the final translation.
        /// </summary>
        private void answerGrid_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e){
            if (MyContext.PanMode && MyContext.PanInProgress){
                Grid grid = sender as Grid;
                grid.ReleaseMouseCapture();
                MyContext.PanInProgress = false;
                targetAnswerRegion.RenderTransform = Transform.Identity;
                RedrawLayoutImmediate();
                UpdateTargetPointsTransform();
                ResetCorrectAnswerRegions();
            }
        }
        #endregion

        #endregion

        #region Animation Related Methods

        /// <summary>
        /// Used for pan moves and pan release; zoom clicks use the 400 ms delayed version so the
        /// change is eased.
        /// </summary>
        private void RedrawLayoutImmediate()
        {
            RedrawLayout(0);
        }

        private void RedrawLayoutDelayed()
        {
            RedrawLayout(400);
        }

        /// <summary>
        /// Animates the image's translate and scale from their previous values to the current ones
        /// over the given duration. The same current transform objects are animated and grouped, so
        /// later reads of CurrentTranslation and CurrentScale see the animated values.
        /// </summary>
        private void RedrawLayout(int delayMilliseconds)
        {
            // Transform the slide (image), holding the grid fixed
            TransformGroup newTransform = new TransformGroup();
            newTransform.Children.Add(CurrentTranslation);  // Warning! These must be in this order, or else the final transform will
            newTransform.Children.Add(CurrentScale);        // not work properly!  See MSDN Library, TransformGroup Class, Examples

            Duration duration = new Duration(TimeSpan.FromMilliseconds(delayMilliseconds));

            QuadraticEase ease = new QuadraticEase();
            ease.EasingMode = EasingMode.EaseInOut;  // Smooth start-stop

            DoubleAnimation transXAnim = new DoubleAnimation(prevTranslation.X, CurrentTranslation.X, duration);
            transXAnim.EasingFunction = ease;
            DoubleAnimation transYAnim = new DoubleAnimation(prevTranslation.Y, CurrentTranslation.Y, duration);
            transYAnim.EasingFunction = ease;
            DoubleAnimation scaleXAnim = new DoubleAnimation(prevScale.ScaleX, CurrentScale.ScaleX, duration);
            scaleXAnim.EasingFunction = ease;
            DoubleAnimation scaleYAnim = new DoubleAnimation(prevScale.ScaleY, CurrentScale.ScaleY, duration);
            scaleYAnim.EasingFunction = ease;

            // The dots and regions are still drawn for the old transform, so during a timed
            // animation the whole overlay gets a temporary transform instead. It moves by the
            // translation change times the old scale and scales by new scale divided by old, which
            // keeps it over the image until the redraw.
            if (delayMilliseconds > 0){
                // Create a fake transform for the slide while the image is morphing.

                TranslateTransform falseTrans = new TranslateTransform(0,0);
                ScaleTransform falseScale = new ScaleTransform(1,1);

                TransformGroup falseTransGrp = new TransformGroup();
                falseTransGrp.Children.Add(falseTrans);
                falseTransGrp.Children.Add(falseScale);
                DoubleAnimation falseTransXAnim = new DoubleAnimation(falseTrans.X, (CurrentTranslation.X - prevTranslation.X) * prevScale.ScaleX, duration);
                // Only the X animation signals completion, and that one event triggers the overlay
                // reset for the whole zoom step.
                falseTransXAnim.Completed += new EventHandler(TransXAnim_Completed);
                falseTransXAnim.EasingFunction = ease;
                DoubleAnimation falseTransYAnim = new DoubleAnimation(falseTrans.Y, (CurrentTranslation.Y - prevTranslation.Y) * prevScale.ScaleY, duration);
                falseTransYAnim.EasingFunction = ease;
                DoubleAnimation falseScaleXAnim = new DoubleAnimation(falseScale.ScaleX, CurrentScale.ScaleX / prevScale.ScaleX, duration);
                falseScaleXAnim.EasingFunction = ease;
                DoubleAnimation falseScaleYAnim = new DoubleAnimation(falseScale.ScaleY, CurrentScale.ScaleY / prevScale.ScaleY, duration);
                falseScaleYAnim.EasingFunction = ease;
                falseTrans.BeginAnimation(TranslateTransform.XProperty, falseTransXAnim);
                falseTrans.BeginAnimation(TranslateTransform.YProperty, falseTransYAnim);
                falseScale.BeginAnimation(ScaleTransform.ScaleXProperty, falseScaleXAnim);
                falseScale.BeginAnimation(ScaleTransform.ScaleYProperty, falseScaleYAnim);

                targetAnswerRegion.RenderTransform = falseTransGrp;
            }
            // With zero delay there is no temporary overlay transform, so any pan offset set by
            // the caller stays on the region layer.
            CurrentTranslation.BeginAnimation(TranslateTransform.XProperty, transXAnim);
            CurrentTranslation.BeginAnimation(TranslateTransform.YProperty, transYAnim);
            CurrentScale.BeginAnimation(ScaleTransform.ScaleXProperty, scaleXAnim);
            CurrentScale.BeginAnimation(ScaleTransform.ScaleYProperty, scaleYAnim);
            
            answerImage.RenderTransform = newTransform;
        }

        /// <summary>
        /// Runs when a delayed redraw ends. It releases the grid capture taken on the zoom click,
        /// drops the temporary overlay transform, and recomputes dot positions and region geometry
        /// for the final transform.
        /// </summary>
        private void TransXAnim_Completed(object sender, EventArgs e)
        {
            answerGrid.ReleaseMouseCapture();
            targetAnswerRegion.RenderTransform = Transform.Identity;
            UpdateTargetPointsTransform();
            ResetCorrectAnswerRegions();
        }
        #endregion

        #region Update Methods
        /// <summary>
        /// Turns the pending regions into screen geometry for the current scale and translation,
        /// plus one negative-space overlay covering the rest of the image. With no pending regions,
        /// both stay empty and null, so the layer is cleared.
        /// </summary>
        private void ResetCorrectAnswerRegions()
        {
            List<Geometry> transformedGeometryList = new List<Geometry>();
            CombinedGeometry combinedRegion = null;
            CombinedGeometry negativeRegion = null;

            // Convert the regions into transformed Geometries
            // Convert the combined Geometry into a negative space overlay
            if (MyContext.PendingCorrectAnswerRegions != null && MyContext.PendingCorrectAnswerRegions.Count > 0)
            {
                transformedGeometryList = TargetQuestionUIHelper
                    .MakeConvertedGeometry(MyContext.PendingCorrectAnswerRegions, answerImage.ActualWidth, answerImage.ActualHeight, CurrentScale, CurrentTranslation);
                
                combinedRegion = TargetQuestionUIHelper.MakeCombinedGeometry(transformedGeometryList);
                negativeRegion = TargetQuestionUIHelper.MakeNegativeSpaceOverlayGeometry(combinedRegion, answerImage.ActualWidth, answerImage.ActualHeight, CurrentScale, CurrentTranslation);
            }

            // Check if the if the existing canvas container matches the same number of new transformed region geometries
            if (transformedGeometryList.Count > 0 && transformedGeometryList.Count == targetCorrectAnswerRegionLayer.Children.Count - 1)
            {
                // If so, just update them
                int correctAnswerRegionPanelIndex = 0;

                // Canvases are matched to geometries in layer order. The index advances only for a
                // Canvas that actually contained a Path.
                foreach (UIElement elem in targetCorrectAnswerRegionLayer.Children)
                {
                    if (elem is Canvas)
                    {
                        Canvas panel = elem as Canvas;

                        bool wasPath = false;
                        foreach (UIElement child in panel.Children)
                        {
                            Path path = child as Path;
                            if (path != null)
                            {
                                wasPath = true;
                                path.Data = transformedGeometryList[correctAnswerRegionPanelIndex];
                            }
                        }

                        if (wasPath)
                        {
                            correctAnswerRegionPanelIndex++;
                        }
                    }
                    else if (elem is Path)
                    {
                        // Attempt to update the negative space overlay
                        Path p = elem as Path;

                        // Adorners are hidden while a rubber-band drag is in progress and shown
                        // again once it ends.
                        p.Data = negativeRegion;
                        AdornerLayer layer = AdornerLayer.GetAdornerLayer(p);
                        if(layer != null)
                        {
                            layer.Visibility = MyContext.DrawRegionInProgress ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }
            }
            //  Otherwise clear the existing layer and create a new set of canvas's
            else
            {
                // Clear all the old regions from the layer
                targetCorrectAnswerRegionLayer.Children.Clear();
                // transformedGeometryList is now a new set of region geometries
                foreach (Geometry canvasGeometry in transformedGeometryList)
                {
                    List<UIElement> elements = TargetQuestionUIHelper.MakeCorrectAnswerRegion(canvasGeometry);

                    Canvas correctAnswerRegionGridGroup = new Canvas();
                    // The canvas is sized from the image's Width and Height, not the Actual values
                    // used elsewhere in this method.
                    correctAnswerRegionGridGroup.Width = answerImage.Width;
                    correctAnswerRegionGridGroup.Height = answerImage.Height;

                    // Adds the CornerBoxAdorners to the AdornerLayer on Canvas load
                    RoutedEventHandler loadedEventHandler = null;
                    // Adorners can only be added once the canvas is in the visual tree and has an
                    // adorner layer, so they are created in the Loaded handler.
                    loadedEventHandler = (object sender, RoutedEventArgs args) =>
                    {
                        UIElement elem0 = correctAnswerRegionGridGroup.Children[0];
                        AdornerLayer layer = AdornerLayer.GetAdornerLayer(elem0);
                        layer.Visibility = MyContext.DrawRegionInProgress ? Visibility.Collapsed : Visibility.Visible;
                        PathGeometry cornerBoxGeometry = (elem0 as System.Windows.Shapes.Path).Data as PathGeometry;

                        // This block just adds the corner adorners
                        foreach (PathFigure figure in cornerBoxGeometry.Figures)
                        {
                            // Adorners are added only for figures with exactly three segments.
                            // Each such figure gets five adorners (four corners and the centre),
                            // all attached to the first region element and grouped so they can act
                            // together.
                            if (figure.Segments.Count == 3)
                            {
                                CornerBoxAdorner topRight = new CornerBoxAdorner(
                                    elements[0],
                                    ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.RIGHT,
                                    this.ClampAdornerLayerPointToImage,
                                    this.OnCorrectAnswerRectResized
                                );
                                CornerBoxAdorner bottomRight = new CornerBoxAdorner(
                                    elements[0],
                                    ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.RIGHT,
                                    this.ClampAdornerLayerPointToImage,
                                    this.OnCorrectAnswerRectResized
                                );
                                CornerBoxAdorner bottomLeft = new CornerBoxAdorner(
                                    elements[0],
                                    ConerBoxAdornerEdge.BOTTOM | ConerBoxAdornerEdge.LEFT,
                                    this.ClampAdornerLayerPointToImage,
                                    this.OnCorrectAnswerRectResized

                                );
                                CornerBoxAdorner topLeft = new CornerBoxAdorner(
                                    elements[0],
                                    ConerBoxAdornerEdge.TOP | ConerBoxAdornerEdge.LEFT,
                                    this.ClampAdornerLayerPointToImage,
                                    this.OnCorrectAnswerRectResized

                                );
                                CornerBoxAdorner center = new CornerBoxAdorner(
                                    elements[0],
                                    ConerBoxAdornerEdge.CENTER,
                                    this.ClampAdornerLayerPointToImage,
                                    this.OnCorrectAnswerRectResized
                                );

                                List<CornerBoxAdorner> adornerList = new List<CornerBoxAdorner>();
                                adornerList.Add(topRight);
                                adornerList.Add(bottomRight);
                                adornerList.Add(bottomLeft);
                                adornerList.Add(topLeft);
                                adornerList.Add(center);

                                CornerBoxAdornerGroup adornerGroup = new CornerBoxAdornerGroup(adornerList);
                                foreach (CornerBoxAdorner adorner in adornerList)
                                {
                                    adorner.CornerBoxAdornerGroup = adornerGroup;
                                }

                                // The centre adorner is added first, so the corner adorners are
                                // layered above it.
                                layer.Add(center);
                                layer.Add(topRight);
                                layer.Add(bottomRight);
                                layer.Add(bottomLeft);
                                layer.Add(topLeft);
                            }
                        }
                        // The handler removes itself, so a canvas that loads again does not get a
                        // second set of adorners.
                        correctAnswerRegionGridGroup.Loaded -= loadedEventHandler;
                    };
                    correctAnswerRegionGridGroup.Loaded += loadedEventHandler;

                    // This loop adds the region geometries transformed to fit the image alongside corner adornersets
                    foreach (UIElement regionElement in elements)
                    {
                        correctAnswerRegionGridGroup.Children.Add(regionElement);
                    }

                    targetCorrectAnswerRegionLayer.Children.Add(correctAnswerRegionGridGroup);
                }

                // The overlay Path is added last, after all region canvases, which is the layout
                // the in-place update branch counts on.
                Path negativeRegionGroup = TargetQuestionUIHelper.MakeNegativeSpaceOverlay(negativeRegion);
                if (negativeRegionGroup != null)
                {
                    targetCorrectAnswerRegionLayer.Children.Add(negativeRegionGroup);
                }
            }
        }
        /// <summary>
        /// Add or remove points on the image depending on the number within TargetPoints of the model 
        /// </summary>
        private void ResetTargetPoints()
        {
            // Sums the points across all adapter groups to get how many dots are needed; a null
            // context or list gives zero and removes every dot.
            int count = 0;
            if (MyContext != null && MyContext.PendingTargetPointAdapterList != null)
            {
                foreach (var group in MyContext.PendingTargetPointAdapterList)
                {
                    count += group.AnswerLocationAdpaterList.Count;
                }
            }

            // Creates new dots on the layer based on how many there need to be
            int difference = count - targetPointLayer.Children.Count;
            if (difference > 0)
            {
                for (int i = 0; i < difference; i++)
                {
                    targetPointLayer.Children.Add(TargetQuestionUIHelper.MakeUnfilledDot());
                }
            }
            else if (difference < 0)
            {
                // Extra dots are removed from the front of the layer. Dots are repainted and
                // retagged by position afterwards, so which ones are removed does not matter.
                targetPointLayer.Children.RemoveRange(0, Math.Abs(difference));
            }

            UpdateTargetPointsTransform();
        }
        /// <summary>
        /// Given the existing TargetPointLayer, assume that dot counts match TargetPoint.Count and move each dot to its relative position
        /// </summary>
        private void UpdateTargetPointsTransform()
        {
            // Does nothing when the dot count differs from the point count. ResetTargetPoints
            // resyncs the count first and then calls this method.
            if (MyContext != null && MyContext.PendingTargetPointAdapterList != null)
            {
                int pendingTargetPointsCount = 0;
                foreach (var group in MyContext.PendingTargetPointAdapterList)
                {
                    pendingTargetPointsCount += group.AnswerLocationAdpaterList.Count;
                }

                if (pendingTargetPointsCount == targetPointLayer.Children.Count)
                {
                    int count = 0;

                    // Loop through the pending points redrawing the same as above on the existing child list
                    foreach (var group in MyContext.PendingTargetPointAdapterList)
                    {
                        foreach (TargetGradedAnswerPointAdapter point in group.AnswerLocationAdpaterList)
                        {
                            // Dots are matched to points by flattened order across groups, and
                            // each dot's Tag is set to the point it now shows.
                            Ellipse dot = targetPointLayer.Children[count] as Ellipse;
                            // Update the tag of the visual element
                            dot.Tag = point;
                            // color the dot if it has been graded
                            if (group.PendingGraded)
                            {
                                if (point.PendingAnswerCorrect)
                                {
                                    dot.Fill = TargetQuestionUIHelper.dotCorrectBrush;
                                }
                                else
                                {
                                    dot.Fill = TargetQuestionUIHelper.dotIncorrectBrush;
                                }
                            }
                            else
                            {
                                dot.Fill = TargetQuestionUIHelper.dotBrush;
                            }


                            // Center the dot on the image and account for the current scaling
                            TranslateTransform tt = new TranslateTransform(
                                ((point.X * Math.Max(answerImage.ActualWidth, answerImage.ActualHeight) - (answerImage.ActualWidth / 2)) + CurrentTranslation.X) * CurrentScale.ScaleX - (dot.Width / 2),
                                ((point.Y * Math.Max(answerImage.ActualWidth, answerImage.ActualHeight) - (answerImage.ActualHeight / 2)) + CurrentTranslation.Y) * CurrentScale.ScaleY - (dot.Height / 2)
                            );


                            // Update/Trigger UI update
                            dot.RenderTransform = tt;
                            count++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Bounding delegate that keeps points on the layer in the bounds of the image
        /// </summary>
        private Point ClampAdornerLayerPointToImage(Point p, Size size)
        {
            // Actual Image bounds
            double actualWidth = answerImage.ActualWidth * CurrentScale.ScaleX;
            // Computes the scaled image size and its left and top edges, then keeps the handle
            // inside by half its own size. Example: width 400, scale 2, translation 0 gives edges
            // at ±400, and a 20-wide handle is clamped to x in [-390, 390].
            double actualHeight = answerImage.ActualHeight * CurrentScale.ScaleY;

            // Layer translation - imageTranslateX/Y
            double actualX = CurrentTranslation.X * CurrentScale.ScaleX - (actualWidth / 2);
            double actualY = CurrentTranslation.Y * CurrentScale.ScaleY - (actualHeight / 2);

            // Half of the widths/heights for the size of the adorner(cursor)
            p.X = Math.Min(actualWidth + actualX - size.Width / 2, Math.Max(actualX + size.Width / 2, p.X));
            p.Y = Math.Min(actualHeight + actualY - size.Height / 2, Math.Max(actualY + size.Height / 2, p.Y));

            return p;
        }

        /// <summary>
        /// Refreshes the layer on resize delegate call back
        /// </summary>
        private void OnCorrectAnswerRectResized(Rect centerRelativeRect)
        {
            // Translate the rect to the relative position on the layer tranlations
            Rect adornerLayerRect = new Rect(
                new Point(
                    centerRelativeRect.TopLeft.X / CurrentScale.ScaleX - CurrentTranslation.X + (answerImage.ActualWidth / 2),
                    centerRelativeRect.TopLeft.Y / CurrentScale.ScaleY - CurrentTranslation.Y + (answerImage.ActualHeight / 2)
                ),
                new Point(
                    centerRelativeRect.BottomRight.X / CurrentScale.ScaleX - CurrentTranslation.X + (answerImage.ActualWidth / 2),
                    centerRelativeRect.BottomRight.Y / CurrentScale.ScaleY - CurrentTranslation.Y + (answerImage.ActualHeight / 2)
                )
            );


            // A resize replaces all pending regions with this single rectangle, and the resulting
            // notification redraws the layer.
            List<REEF_Geometry> correctAnswerRegions = new List<REEF_Geometry>();

            RectangleGeometry rectGeom = new RectangleGeometry(adornerLayerRect);
            correctAnswerRegions.Add(
                TargetQuestionUIHelper.MakeConvertedReefGeometry(rectGeom, answerImage.ActualWidth, answerImage.ActualHeight));

            MyContext.PendingCorrectAnswerRegions = correctAnswerRegions;
        }

        #endregion
    }
}
