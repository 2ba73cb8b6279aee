using System.Windows.Forms;

using MivaDex.StarIO;

namespace SteadyLANSettingUtility
{
	public partial class SteadyLANSettingForm : Form , ISteadyLANSettingForm
	{
	}
}
