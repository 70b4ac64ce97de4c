/*
 * The constructor only loads the XAML-defined content; no other logic is declared here.
 */
using evritra.mivenor.service.framework.download;
using evritra.mivenor.service.evrirex.rescue.common;
using evritra.mivenor.service.evrirex.rescue.Entity;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace evritra.mivenor.service.evrirex.rescue.Controls
{
	/// <summary>
	/// RescueStepView.xaml 的交互逻辑
	/// </summary>
	public partial class RescueStepView : UserControl
	{
		public RescueStepView()
		{
			this.InitializeComponent();
		}
	}
}
