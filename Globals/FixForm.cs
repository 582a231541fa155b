/*
 * A 300×300 form titled "FixForm" whose constructor disposes it if setting up its components
 * throws.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Globals;
public class FixForm : Form
{
	/// <summary> 
	/// Required designer variable.
	/// </summary>
	private Container components;

    public FixForm()
    {
		bool flag = false;
        try
        {
            InitializeComponent();
            flag = true;
        }
        finally
        {
            // Reached only when InitializeComponent threw; the exception still propagates.
            if (!flag)
            {
                Dispose(true);
            }
        }
    }

    private void InitializeComponent()
    {
        components = new Container();
        var size = new Size(300, 300);
        Size = size;
        Text = "FixForm";
    }
}
