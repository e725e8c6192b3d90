/*
 * Draws a semi-transparent copy of a dragged element in the owner's adorner layer. When more than
 * one item is dragged, it also draws a count badge. The constructor records where the mouse
 * grabbed the element. Setting LeftOffset or TopOffset subtracts that grab point, stores the
 * result and calls UpdatePosition. That makes the layer call GetDesiredTransform, which shifts the
 * copy by the stored offsets.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace ContentsManagementApp.Common
{
	/// <summary>
	/// ドラッグの際のマウスに重なって表示する表示要素を生成するAdorner
	/// </summary>
	public class DragAdorner : Adorner
	{
		protected UIElement child = null;				//表示する要素
		protected UIElement owner = null;				//アドーンの親要素
		protected double xCenter = 0;						//要素の中央のX座標
		protected double yCenter = 0;						//要素の中央のY座標
		protected UIElement counter = null;			//カウンタ
		private double leftOffset = 0;					//横方向へのオフセット値
		private double topOffset = 0;						//縦方向へのオフセット値

		/// <summary>
		/// 要素の横方向へのオフセット値
		/// </summary>
		public double LeftOffset
		{
			get
			{
				return this.leftOffset;
			}
			set
			{
				// Example: with the element grabbed 30 px from its left edge (xCenter 30), setting
				// 200 stores 170, so the grab point stays under x 200. The getter returns 170, not
				// the value assigned.
				this.leftOffset = value - this.xCenter;
				this.UpdatePosition();
			}
		}

		/// <summary>
		/// 要素の縦方向へのオフセット値
		/// </summary>
		public double TopOffset
		{
			get
			{
				return this.topOffset;
			}
			set
			{
				this.topOffset = value - this.yCenter;
				this.UpdatePosition();
			}
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="_owner">ドラッグ＆ドロップ対象を含む最小の親要素</param>
		/// <param name="_adornElement">ドラッグ＆ドロップされたオブジェクトからビジュアルデータを受け取る要素</param>
		/// <param name="_opacity">透明度</param>
		public DragAdorner(UIElement _owner, UIElement _adornElement, double _opacity, int count) : base(_owner)
		{
			this.owner = _owner;

			//Adornerで表示するための要素を作成する
			VisualBrush vb = new VisualBrush(_adornElement);
			// The VisualBrush paints the element's current look, and the size comes from
			// RenderSize. If the element has not been laid out, the copy is empty.
			Rectangle rect = new Rectangle()
			{
				Width = _adornElement.RenderSize.Width,
				Height = _adornElement.RenderSize.Height,
				Fill = vb,
				Opacity = _opacity
			};

			//位置調整用パラメータに値を格納
			Point p = Mouse.PrimaryDevice.GetPosition(_adornElement);
			// Read relative to the element when the adorner is built, so it must be built while
			// the drag is under way; the offset setters subtract these values.
			this.xCenter = p.X;
			this.yCenter = p.Y;
			this.child = rect;

			//カウント数を表示
			this.counter = null;
			if (count > 1)
			{
				Border cv = new Border();
				cv.BorderBrush = Brushes.White;
				cv.Background = Brushes.RoyalBlue;
				cv.BorderThickness = new Thickness(2);

				TextBlock cn = new TextBlock();
				cn.Padding = new Thickness(4, 0, 4, 0);
				cn.IsHitTestVisible = false;
				cn.Text = "" + count;

				cn.Foreground = Brushes.White;
				cn.Background = Brushes.RoyalBlue;

				cn.FontWeight = FontWeights.ExtraBold;
				cn.FontSize = 12;

				cn.HorizontalAlignment = HorizontalAlignment.Center;
				cn.VerticalAlignment = VerticalAlignment.Center;

				cv.Child = cn;

				cv.Measure(new Size(_adornElement.RenderSize.Width, _adornElement.RenderSize.Height));

				// The badge is a square whose side is the larger of its measured width and height.
				// Example: element 100x80 and badge 24x18 give side 24, left 38 and top 28, so the
				// badge is centred.
				double _wdh = cv.DesiredSize.Width;
				if (_wdh < cv.DesiredSize.Height)
				{
					_wdh = cv.DesiredSize.Height;
				}

				double _left = (_adornElement.RenderSize.Width - _wdh) / 2;
				double _top = (_adornElement.RenderSize.Height - _wdh) / 2;

				cv.Margin = new Thickness(_left, _top, 0, 0);
				// The badge is arranged once here because ArrangeOverride arranges only the copy.
				// The arrange width includes the left margin, so the Border itself ends up _wdh
				// wide.
				cv.Arrange(new Rect(0, 0, _wdh + _left, _top + _wdh));

				this.counter = cv;
			}
		}

		/// <summary>
		/// PositionとTranslateTransform an Adornerを関連づけるメソッド
		/// </summary>
		private void UpdatePosition()
		{
			// Parent is null until the adorner is added to a layer; the offsets are still stored
			// and take effect when the layer next asks for the transform.
			AdornerLayer layer = this.Parent as AdornerLayer;
			if (layer != null)
			{
				layer.Update(this.AdornedElement);
			}
		}

		protected override Visual GetVisualChild(int _index)
		{
			return _index == 0 ? child : counter;
		}

		protected override int VisualChildrenCount
		{
			get
			{
				// Index 0 is the copy and index 1 the badge, matching GetVisualChild.
				return counter == null ? 1 : 2;
			}
		}

		protected override Size MeasureOverride(Size _finalSize)
		{
			this.child.Measure(_finalSize);
			return this.child.DesiredSize;
		}

		protected override Size ArrangeOverride(Size _finalSize)
		{
			// The copy is arranged at the origin; its on-screen position comes only from
			// GetDesiredTransform.
			this.child.Arrange(new Rect(this.child.DesiredSize));
			return _finalSize;
		}

		public override GeneralTransform GetDesiredTransform(GeneralTransform _transform)
		{
			GeneralTransformGroup transformGroup = new GeneralTransformGroup();
			transformGroup.Children.Add(base.GetDesiredTransform(_transform));
			transformGroup.Children.Add(new TranslateTransform(this.leftOffset, this.topOffset));
			return transformGroup;
		}
	}
}
