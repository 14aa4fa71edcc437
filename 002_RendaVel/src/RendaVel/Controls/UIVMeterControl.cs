using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Syncfusion.SfGauge.XForms;
using RendaVel.Layouts;
using Core;
using Core.Helper;
using Core.Consts;
using Client;
using RendaVel.Interface;
using System.Runtime.CompilerServices;
using System.Timers;

namespace RendaVel.Controls
{
	public class UIVMeterControl : UIBaseControl
	{
		/// <summary>
		/// The m fotogram (the max range of the vmeters) - biggest vmeter = 70 - smallest vmeter = 50
		/// </summary>
		private int maxFotogram = 1;

		/// <summary>
		/// The m fotogram path
		/// </summary>
		private string fotogramPath = string.Empty;
		/// <summary>
		/// The m scale path
		/// </summary>
		private string scalePath = string.Empty;
		/// <summary>
		/// The m book mark path
		/// </summary>
		private string bookMarkPath = string.Empty;
		/// <summary>
		/// The m vm value
		/// </summary>
		private decimal vmValue = 0.0M;

		/// <summary>
		/// magic number for the fitting the ftg image to the rotating scale
		/// </summary>
		private int scaleYoff;

		/// <summary>
		/// The current ftg
		/// </summary>
		private int ftgId;

		/// <summary>
		/// The maximum fotogram for a big vmeter (bike brake and license brake)
		/// </summary>
		private const int maxFotogramBIG = 70;
		/// <summary>
		/// The maximum fotogram for a small vmeter (car decelaration and change lane)
		/// </summary>
		private const int maxFotogramSMALL = 50;

		/// <summary>
		/// Gets or sets the vm value.
		/// </summary>
		/// <value>The vm value.</value>
		public decimal VMValue
		{
			get
			{
				return vmValue;
			}
			set
			{
				// Setting the same value does nothing: no scale or frame is recomputed and nothing
				// is redrawn.
				if (vmValue != value)
				{
					vmValue = value;

					// The old paths are kept so that only what changed is redrawn: the scale image
					// when the scale switched, the active level when the frame number changed.
					var oldFotogram = FotogramPath;
					var oldScale = ScalePath;
					// The shared scales must be updated first, because ComputeFotogram reads
					// currentscale and CurrentQuintuplet to pick the frame and the scale file.
					updateScales();
					ComputeFotogram(false, null);
					//update only if the controlToUpdate is set -> there were no pictures in the teststand setting when this vmeter was created -> but maybe the user has transfered pics later on into the programm
					if (controlToUpdate != null)
					{
						// update the setted vmValue in the vmetermodel (check oldScale with newScale)
						if (ScalePath != oldScale)
						{
							setScaleControl(controlToUpdate);
						}

						//update only the fotogram (check oldFotogram with newFotogram)
						if (FotogramPath != oldFotogram)
						{
							setValueControl(controlToUpdate);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Updates the shown scale of every vmeter type to the current values.
		/// </summary>
		private static void updateScales()
		{
			// Updates one shared scale per vmeter type under the same lock as AddVMeter and
			// RemoveVMeter, so the type lists do not change while they are read.
			lock (vmetersLock)
			{
				for (int i = 0; i < enumlen; i++)
				{
					if (vmeters[i].Count > 0)
					{
						UIVMeterControl uiVM = null;
						if (vmeters[i].Count > 1)
						{
							// With several vmeters of one type, the highest value picks the scale,
							// so the shared scale fits the largest reading.
							uiVM = vmeters[i].OrderByDescending(p => p.vmValue).FirstOrDefault();
						}
						else
						{
							uiVM = vmeters[i][0];
						}
						// Quintuplet mode: Fourth is the value at which to step to the next entry,
						// Third the value at which to step back, and -1 turns that direction off.
						// For example, BrakeMaxPressure on entry 0 (scale 350) steps up at 350 to
						// entry 1 (scale 700) and steps back only at 300 or lower. Readings
						// between 300 and 350 keep whichever scale is shown.
						if (uiVM.usesQuintuplet)
						{
							//hier kommt jetz das quintuplet rein, mit dem das aufspringen der Skala bei gewissen Werten überprüft wird
							if (quintupletList[CurrentQuintuplet].Fourth != -1 && uiVM.vmValue >= quintupletList[CurrentQuintuplet].Fourth && quintupletList.Count > CurrentQuintuplet + 1)
							{
								// The guards keep the index inside the list. The index is shared
								// by all vmeters, so this step changes it for all of them.
								CurrentQuintuplet++;
							}
							if (quintupletList[CurrentQuintuplet].Third != -1 && uiVM.vmValue <= quintupletList[CurrentQuintuplet].Third && CurrentQuintuplet > 0)
							{
								CurrentQuintuplet--;
							}
						}
						else
						{
							//save the scale as currentscale but don't change (hysteresis) 
							decimal upper = (decimal)currentscale[i] * (1.0M + hysteresis / 100.0M);
							decimal lower = (decimal)currentscale[i] * (1.0M - hysteresis / 100.0M);
							// Rescale only when the value leaves a ±hysteresis % band around the
							// current scale. With hysteresis 10 and scale 350, the band is 315 to
							// 385. Index 4 skips the band and is rescaled on every call.
							if (uiVM.vmValue > upper || uiVM.vmValue < lower || i == 4)
							{
								int newScale = -1;
								// Picks the first scale above the value, or the last scale when
								// the value reaches or passes all of them. For example, scales
								// 700, 2100, 4200 give 2100 for 800 and 4200 for 5000. An empty
								// list would store -1.
								for (int s = 0; s < scales[i].Count; s++)
								{
									newScale = scales[i][s];
									if (uiVM.vmValue < newScale)
									{
										break;
									}
								}
								currentscale[i] = newScale;
							}
						}
					}
				}
			}
		}

		//save the current used scale + fotogram vmeter config (this would be the quintuplet)
		public static int CurrentQuintuplet
		{
			get
			{
				return _currentQuintuplet;
			}
			set
			{
				_currentQuintuplet = value;
			}
		}

		/// <summary>
		/// Gets or sets the scale path.
		/// </summary>
		/// <value>The scale path.</value>
		public string ScalePath
		{
			get
			{
				return scalePath;
			}
			set
			{
				scalePath = value;
			}
		}

		/// <summary>
		/// Gets or sets the fotogram path.
		/// </summary>
		/// <value>The fotogram path.</value>
		public string FotogramPath
		{
			get
			{
				return fotogramPath;
			}
			set
			{
				fotogramPath = value;
			}
		}

		/// <summary>
		/// Gets or sets the book mark path.
		/// </summary>
		/// <value>The book mark path.</value>
		public string BookMarkPath
		{
			get
			{
				return bookMarkPath;
			}
			set
			{
				bookMarkPath = value;
			}
		}

		/// <summary>
		/// Represents the current used layout of this vmeter
		/// </summary>
		private ControlsLayout layout;
		/// <summary>
		/// The book mark source
		/// </summary>
		private ImageSource bookMarkSource;
		/// <summary>
		/// The scale image
		/// </summary>
		private Image scaleImage;
		/// <summary>
		/// The vmeter book mark
		/// </summary>
		private Image vMeterBookMark;
		/// <summary>
		/// Contains the 71 or 51 images (only the fotogram, the bookmark and the scale is merged in some order)
		/// </summary>
		private VMeterLayout vMeterLayout;
		/// <summary>
		/// The scale layout
		/// </summary>
		private RelativeLayout scaleLayout;

		/// <summary>
		/// set the fotogram and scale with preload (don't show to user) if vmeterControl.Size already exists
		/// </summary>
		/// <returns>The fotogram.</returns>
		/// <param name="vMeterControl">V meter control.</param>
		public void ComputeFotogram(bool isFirst, VMeterControl vMeterControl)
		{
			//compute the fotogram
			var fotogramString = Consts.LatestVersionArchive + Consts.PathVMeter;
			// The type decides the image folder and the frame count: 70 for the big types, 50 for
			// the small ones. A type not listed keeps the previous maxFotogram and the bare base
			// path.
			switch (vmType)
			{
				case VMeterControl.VMeterType.BrakeMaxPressure:
					fotogramString += "big/VMB";
					maxFotogram = maxFotogramBIG;
					break;
				case VMeterControl.VMeterType.ParkingValue:
					fotogramString += "big/VMB";
					maxFotogram = maxFotogramBIG;
					break;
				case VMeterControl.VMeterType.SpringActingTime:
					fotogramString += "big/VMB";
					maxFotogram = maxFotogramBIG;
					break;
				case VMeterControl.VMeterType.ChangingLane:
					fotogramString += "small/VMS";
					maxFotogram = maxFotogramSMALL;
					break;
				case VMeterControl.VMeterType.CarBraking:
					fotogramString += "small/VMS";
					maxFotogram = maxFotogramSMALL;
					break;
			}
			string fileName = string.Empty;
			// Negative values leave FotogramPath and ftgId unchanged.
			if (vmValue > 0)
			{
				decimal currentView;

				if (!usesQuintuplet)
				{
					currentView = (decimal)currentscale[(int)vmType] / (decimal)maxFotogram;
				}
				else
				{
					currentView = (decimal)quintupletList[CurrentQuintuplet].Second / (decimal)maxFotogram;
				}

				// Each frame covers scale / maxFotogram units, so the frame is the value divided
				// by that width, truncated and clamped to maxFotogram. For example, scale 350 on a
				// big vmeter gives 5 per frame, and 123 gives 24.6, so the file is "0024.png".
				var ratio = vmValue / currentView;
				ftgId = (int)ratio;
				if (ftgId > maxFotogram)
				{
					ftgId = maxFotogram;
				}
				// Frame 0 is kept for exactly zero, so any positive reading smaller than one frame
				// still shows frame 1.
				if (ftgId == 0)
				{
					ftgId = 1;
				}
				fileName = ftgId.ToString("0000") + ".png";
				FotogramPath = fotogramString + fileName;
			}
			else if (vmValue == 0)
			{
				ftgId = 0;
				fileName = ftgId.ToString("0000") + ".png";
				FotogramPath = fotogramString + fileName;
			}
			// The bookmark image uses the frame prefix itself, for example "big/VMB.png".
			BookMarkPath = fotogramString + ".png";

			if (vMeterControl != null)
			{
				//register the images of the vmeter if the size is not yet in the dictionary
				if (isFirst && !App.VMeterUrl.ContainsKey(vMeterControl.Size))
				{
					App.VMeterUrl.Add(vMeterControl.Size, App.GetFotogramSources(fotogramString, maxFotogram));
				}
			}

			//compute the scale
			var scaleString = Consts.LatestVersionArchive + Consts.PathVMeter;

			switch (vmType)
			{
				case VMeterControl.VMeterType.BrakeMaxPressure:
					scaleString += "scales/B";
					break;
				case VMeterControl.VMeterType.ParkingValue:
					scaleString += "scales/B";
					break;
				case VMeterControl.VMeterType.SpringActingTime:
					scaleString += "scales/B";
					break;
				case VMeterControl.VMeterType.ChangingLane:
					scaleString += "scales/S";
					break;
				case VMeterControl.VMeterType.CarBraking:
					scaleString += "scales/S";
					break;
			}
			// Scale files are named by group, side and scale value, for example "scales/B" + "L" +
			// "0350.png".
			scaleString += vmSide == VMeterControl.VMeterSide.Left ? "L" : "R";

			// Uses the same scale source as the frame computation above, so the frame and the
			// scale image match.
			if (!usesQuintuplet)
			{
				scaleString += currentscale[(int)vmType].ToString("0000") + ".png";
			}
			else
			{
				scaleString += quintupletList[CurrentQuintuplet].Second.ToString("0000") + ".png";
			}
			ScalePath = scaleString;
		}

		/// <summary>
		/// Sets the scale control.
		/// </summary>
		/// <param name="vMeterControl">V meter control.</param>
		/// <param name="firstTime">If set to <c>true</c> [first time].</param>
		private void setScaleControl(VMeterControl vMeterControl, bool firstTime = false)
		{
			var urlScale = DependencyService.Get<ISaveFile>().GetPathImage(ScalePath);
			scaleImage.Source = ImageSource.FromFile(urlScale);
			if (!firstTime)
			{
				// On later calls the previous scale layout is removed first, so only one scale is
				// shown. On the first call there is none yet.
				vMeterLayout.Children.Remove(scaleLayout);
			}

			scaleLayout = new RelativeLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			// The scale image is inset by scaleYoff from the top and shortened by 1.6 × scaleYoff:
			// 4 and 6.4 units, or 8 and 12.8 for the small types.
			scaleLayout.Children.Add(scaleImage, Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(GetYoffset), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(GetHeight));

			// Horizontal: the scale takes the half named by the side, and the frame levels take
			// the other half. Vertical vmeters show no scale.
			if (vmOrientation == VMeterControl.VMeterOrientation.Horizontal)
			{
				if (vMeterControl.Side == VMeterControl.VMeterSide.Left)
				{
					vMeterLayout.Children.Add(scaleLayout, Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return parent.Width / 2; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
				}
				else
				{
					vMeterLayout.Children.Add(scaleLayout, Constraint.RelativeToParent(parent => { return (parent.X + parent.Width / 2); }), Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return parent.Width / 2; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
				}
			}
			else
			{
				scaleLayout.IsVisible = false;
				vMeterLayout.Children.Remove(scaleLayout);
			}
		}

		/// <summary>
		/// The c vmeters
		/// </summary>
		static List<UIVMeterControl>[] vmeters = null;
		/// <summary>
		/// The vm orientation
		/// </summary>
		private VMeterControl.VMeterOrientation vmOrientation;
		/// <summary>
		/// Sets the value control.
		/// </summary>
		/// <param name="vMeterControl">V meter control.</param>
		/// <param name="firstTime">If set to <c>true</c> [first time].</param>
		private void setValueControl(VMeterControl vMeterControl, bool firstTime = false)
		{
			if (firstTime)
			{
				if (vMeterControl.IntValue != null)
				{
					// controlToUpdate is still null during construction, so this setter recomputes
					// the paths but does not call setValueControl again.
					VMValue = vMeterControl.IntValue.Value;
				}
				VMeterLayoutLevels levels = new VMeterLayoutLevels();
				// One level per registered frame source, with NumberLevel as the frame number.
				// ftgId must have a matching level, or the lookup at the end returns null and the
				// property access throws.
				for (int i = 0; i < App.VMeterUrl[vMeterControl.Size].Count; i++)
				{
					VMeterLayoutLevel l = new VMeterLayoutLevel();
					var image = new Image();
					image.BatchBegin();
					image.Source = App.VMeterUrl[vMeterControl.Size][i];
					image.BatchCommit();
					if (vmOrientation == VMeterControl.VMeterOrientation.Vertical)
					{
						image.Rotation = 90;
					}
					l.Children.Add(image, Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
					l.NumberLevel = i;
					if (vmOrientation == VMeterControl.VMeterOrientation.Vertical)
					{
						l.Rotation = 90;
					}

					levels.Add(l);
				}
				vMeterLayout.Levels = levels;
				var urlBook = DependencyService.Get<ISaveFile>().GetPathImage(BookMarkPath);
				bookMarkSource = ImageSource.FromFile(urlBook);
				vMeterBookMark = new Image();
				vMeterBookMark.BatchBegin();
				vMeterBookMark.Source = bookMarkSource;
				vMeterBookMark.BatchCommit();
				// Level 0 starts active so that the lookup for the active level below finds one.
				vMeterLayout.Levels.FirstOrDefault(l => l.NumberLevel == 0).IsActive = true;
				foreach (var l in vMeterLayout.Levels)
				{
					if (vmOrientation == VMeterControl.VMeterOrientation.Horizontal)
					{
						if (vMeterControl.Side == VMeterControl.VMeterSide.Left)
						{
							vMeterLayout.Children.Add(l, Constraint.RelativeToParent(parent => { return parent.X + parent.Width / 2; }), Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return parent.Width / 2; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
						}
						else
						{
							vMeterLayout.Children.Add(l, Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return parent.Width / 2; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
						}
					}
					else
					{
						vMeterLayout.Children.Add(l, Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
						if (vmOrientation == VMeterControl.VMeterOrientation.Vertical)
						{
							vMeterLayout.Rotation = 90;
						}
					}
				}
				// The bookmark is added after all levels, so it is drawn above the frames.
				if (vmOrientation == VMeterControl.VMeterOrientation.Horizontal)
				{
					if (vMeterControl.Side == VMeterControl.VMeterSide.Left)
					{
						vMeterLayout.Children.Add(vMeterBookMark, Constraint.RelativeToParent(parent => { return parent.X + parent.Width / 2; }), Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return parent.Width / 2; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
					}
					else
					{
						vMeterLayout.Children.Add(vMeterBookMark, Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return parent.Width / 2; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
					}
				}
				else
				{
					vMeterLayout.Children.Add(vMeterBookMark, Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return 0; }), Constraint.RelativeToParent(parent => { return parent.Width; }), Constraint.RelativeToParent(parent => { return parent.Height; }));
				}


				layoutControl.Children.Add(vMeterLayout, Constraint.RelativeToParent(p => p.X), Constraint.RelativeToParent(p => p.Y), Constraint.RelativeToParent(p => p.Width), Constraint.RelativeToParent(p => p.Height));

				Content = layoutControl;
			}
			// Keeps exactly one level active: the current one is switched off before the level for
			// ftgId is switched on.
			vMeterLayout.Levels.FirstOrDefault(l => l.IsActive).IsActive = false;
			vMeterLayout.Levels.FirstOrDefault(l => l.NumberLevel == ftgId).IsActive = true;
		}
		/// <summary>
		/// The current entity of vmeters - for resetting the app.
		/// </summary>
		private VMeterControl controlToUpdate;
		/// <summary>
		/// Gets or sets the vm side.
		/// </summary>
		/// <value>The vm side.</value>
		private VMeterControl.VMeterSide vmSide;

		/// <summary>
		/// The c scales for every locomotive
		/// </summary>
		static List<int>[] scales = null;
		/// <summary>
		/// The 5 step scale
		/// </summary>
		static int[] currentscale = null;
		/// <summary>
		/// hysterese - schmitters trigger
		/// </summary>
		static int hysteresis = 10;

		/// <summary>
		/// The upper change limit
		/// </summary>
		public static int? upperChangeLimit = null;
		/// <summary>
		/// The lower change limit
		/// </summary>
		public static int? lowerChangeLimit = null;

		/// <summary>
		/// Determines whether this instance is with fixed scales.
		/// </summary>
		/// <returns><c>true</c> if this instance is with fixed scales; otherwise, <c>false</c>.</returns>
		public bool IsWithFixedScales = false;

		/// <summary>
		/// True when the current quintuplet is for this vmeter's type and its scales are not fixed: then the quintuplet gives the scale
		/// </summary>
		private bool usesQuintuplet => quintupletList.Count != 0 && !IsWithFixedScales && quintupletList[CurrentQuintuplet].Fifth == vmType;

		/// <summary>
		/// The c quintuple list
		/// </summary>
		static List<Quintuplet<int, int, int, int, VMeterControl.VMeterType>> quintupletList = new List<Quintuplet<int, int, int, int, VMeterControl.VMeterType>>();

		/// <summary>
		/// The c current quintuple
		/// </summary>
		static int _currentQuintuplet = 0;

		/// <summary>
		/// The type
		/// </summary>
		private VMeterControl.VMeterType? vmType;

		/// <summary>
		/// create preload from every vmeter Type
		/// </summary>
		static UIVMeterControl()
		{
			// Fields as read in this class: Second is the scale, Third the step-down value, Fourth
			// the step-up value (-1 for none), and Fifth the vmeter type. First is not read.
			// Entries of one type must be adjacent and in rising scale order, because updateScales
			// moves the index by one.
			quintupletList.Add(new Quintuplet<int, int, int, int, VMeterControl.VMeterType>(0, 350, -1, 350, VMeterControl.VMeterType.BrakeMaxPressure));
			quintupletList.Add(new Quintuplet<int, int, int, int, VMeterControl.VMeterType>(0, 700, 300, -1, VMeterControl.VMeterType.BrakeMaxPressure));
			quintupletList.Add(new Quintuplet<int, int, int, int, VMeterControl.VMeterType>(0, 140, -1, 140, VMeterControl.VMeterType.SpringActingTime));
			quintupletList.Add(new Quintuplet<int, int, int, int, VMeterControl.VMeterType>(0, 350, 120, -1, VMeterControl.VMeterType.SpringActingTime));

			// Shadows the static enumlen with the same value. Every index from 0 to enumlen-1
			// needs a scales list and a vmeters list, or the currentscale loop throws and the type
			// fails to initialise.
			int enumlen = Enum.GetNames(typeof(VMeterControl.VMeterType)).Length;
			scales = new List<int>[enumlen];
			scales[0] = new List<int>();
			scales[0].Add(350); scales[0].Add(700);						// bremsdruck
			scales[2] = new List<int>();
			scales[2].Add(140); scales[2].Add(350);
			scales[1] = new List<int>();
			scales[1].Add(700); scales[1].Add(2100); scales[1].Add(4200);	// park
			scales[3] = new List<int>();
			scales[3].Add(25); scales[3].Add(50); scales[3].Add(100);
			scales[4] = new List<int>();
			scales[4].Add(10); scales[4].Add(20); scales[4].Add(25); scales[4].Add(50); scales[4].Add(100);

			currentscale = new int[enumlen];
			// Every type starts on its smallest scale.
			for (int i = 0; i < enumlen; i++)
				currentscale[i] = scales[i][0];

			vmeters = new List<UIVMeterControl>[enumlen];
			vmeters[0] = new List<UIVMeterControl>();
			vmeters[2] = new List<UIVMeterControl>();
			vmeters[1] = new List<UIVMeterControl>();
			vmeters[3] = new List<UIVMeterControl>();
			vmeters[4] = new List<UIVMeterControl>();

		}

		/// <summary>
		/// Initializes a new instance of the <see cref="T:RendaVel.Controls.UIVMeterControl"/> class.
		/// </summary>
		/// <param name="tcpClient">Tcp client.</param>
		/// <param name="vMeterControl">vmeter</param>
		/// <param name="type">Type of the vmeter</param>
		public UIVMeterControl(Client.Client tcpClient, VMeterControl vMeterControl, VMeterControl.VMeterType type, VMeterControl.VMeterSide side, ControlsLayout layoutToRender)
			: base(tcpClient, vMeterControl)
		{
			layout = layoutToRender;
			vmType = type;
			vmSide = side;
			vmOrientation = vMeterControl.Orientation;
			scaleYoff = 4;
			if (vmType != null)
			{
				switch (vmType.Value)
				{
					case VMeterControl.VMeterType.ChangingLane:
						// Small vmeters double the scale offset to 8.
						scaleYoff *= 2;
						break;
					case VMeterControl.VMeterType.CarBraking:
						scaleYoff *= 2;
						break;
				}
			}
			// Resets the index shared by all vmeters. The numeric value of CurrentVmeterType is
			// used as a list index and must be below quintupletList.Count, or usesQuintuplet
			// throws.
			CurrentQuintuplet = (int)CurrentVmeterType;
			IsWithFixedScales = false;
			// Parking vmeters never use a quintuplet; they follow their scale list with
			// hysteresis.
			if (vMeterControl.Type == VMeterControl.VMeterType.ParkingValue)
			{
				IsWithFixedScales = true;
			}

			// Order matters: the paths and frame registration come first, then the layout and the
			// scale image that setScaleControl and setValueControl fill.
			ComputeFotogram(true, vMeterControl);
			vMeterLayout = new VMeterLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			scaleImage = new Image();
			setScaleControl(vMeterControl, true);
			setValueControl(vMeterControl, true);
		}

		/// <summary>
		/// Adds the vmeter to the static global timer event
		/// </summary>
		public void AddVMeter()
		{
			if (vmType != null)
			{
				lock (UIVMeterControl.vmetersLock)
				{
					// Removing before adding keeps each vmeter at most once in its type list, even
					// if AddVMeter is called twice.
					vmeters[(int)vmType.Value].Remove(this);
					vmeters[(int)vmType.Value].Add(this);
				}
			}
		}

		/// <summary>
		/// Removes the vmeter from the static global timer event
		/// </summary>
		public void RemoveVMeter()
		{
			if (vmType != null)
			{
				lock (UIVMeterControl.vmetersLock)
				{
					vmeters[(int)vmType.Value].Remove(this);
				}
			}
		}

		/// <summary>
		/// Updates the value.
		/// </summary>
		/// <param name="value">Value.</param>
		public void UpdateValue(int value, VMeterControl control)
		{
			//set the current VM we want to update - there will be only 5 of this objects during runtime
			controlToUpdate = control;
			//update the GUI
			VMValue = value;
		}

		/// <summary>
		/// Calculate some absolute position for the scale on the horizonatl vmeters only
		/// </summary>
		/// <returns>height of the scale layout</returns>
		/// <param name="parent">Parent.</param>
		private double GetHeight(RelativeLayout parent)
		{
			return parent.Height - scaleYoff * 1.6;
		}

		/// <summary>
		/// Calculate some absolute position for the scale on the horizonatl vmeters only
		/// </summary>
		/// <returns>vertic</returns>
		/// <param name="parent">Parent.</param>
		private double GetYoffset(RelativeLayout parent)
		{
			return scaleYoff;
		}

		/// <summary>
		/// The current vmeter type - helps us to find the next maximum pressure type or diplay the actual stored value in vmeter
		/// </summary>
		public static VMeterControl.VMeterType CurrentVmeterType;

		/// <summary>
		/// Lock for the lists of registered vmeters
		/// </summary>
		private static object vmetersLock = new object();
		/// <summary>
		/// The amount of different vmeters
		/// </summary>
		private static int enumlen = Enum.GetNames(typeof(VMeterControl.VMeterType)).Length;
	}
}
