using System;
using System.Collections.Generic;
using System.Windows.Forms;

/// <summary>
/// Lists the markers whose description holds the search text; OK gives the chosen one's place, or
/// resultF -1 when none is chosen.
/// </summary>
internal sealed class FindDialog : Form
{
    internal int resultF;
    internal int resultX;
    internal int resultY;
    internal int resultIndex;
    internal bool markResult;
    private System.ComponentModel.IContainer components;
    private List<int> found = new List<int>();
    private Label searchLabel;
    private TextBox search;
    private ListBox results;
    private CheckBox mark;
    private Button ok;
    private Button cancel;

    internal FindDialog()
    {
        InitializeComponent();
    }

    private void searchChanged(object sender, EventArgs e)
    {
        MarkerStore markers = MainForm.markers;
        found.Clear();
        results.Items.Clear();
        for (int i = 0; i < markers.objectCount; i++)
        {
            if (markers.objects[i].desc.IndexOf(search.Text, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                found.Add(i);
                results.Items.Add(markers.objects[i].desc);
            }
        }
    }

    private void okClick(object sender, EventArgs e)
    {
        if (results.SelectedIndex == -1)
        {
            resultF = -1;
            return;
        }
        resultIndex = found[results.SelectedIndex];
        UOCartographer.Object o = MainForm.markers.objects[resultIndex];
        resultX = o.x;
        resultY = o.y;
        if (o.facet != -1)
        {
            resultF = o.facet;
        }
        else if (resultF != 1)
        {
            resultF = 0;
        }
        markResult = mark.Checked;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.searchLabel = new Label();
        this.search = new TextBox();
        this.results = new ListBox();
        this.mark = new CheckBox();
        this.ok = new Button();
        this.cancel = new Button();
        this.SuspendLayout();
        this.searchLabel.AutoSize = true;
        this.searchLabel.Location = new System.Drawing.Point(12, 15);
        this.searchLabel.Name = "searchLabel";
        this.searchLabel.Size = new System.Drawing.Size(44, 13);
        this.searchLabel.TabIndex = 5;
        this.searchLabel.Text = "Search:";
        this.search.Location = new System.Drawing.Point(62, 12);
        this.search.Name = "search";
        this.search.Size = new System.Drawing.Size(320, 20);
        this.search.TabIndex = 0;
        this.search.TextChanged += new System.EventHandler(this.searchChanged);
        this.results.Location = new System.Drawing.Point(12, 38);
        this.results.Name = "results";
        this.results.Size = new System.Drawing.Size(370, 199);
        this.results.TabIndex = 1;
        this.mark.AutoSize = true;
        this.mark.Location = new System.Drawing.Point(12, 250);
        this.mark.Name = "mark";
        this.mark.Size = new System.Drawing.Size(87, 17);
        this.mark.TabIndex = 2;
        this.mark.Text = "Mark result";
        this.mark.UseVisualStyleBackColor = true;
        this.ok.DialogResult = DialogResult.OK;
        this.ok.Location = new System.Drawing.Point(226, 246);
        this.ok.Name = "OK";
        this.ok.Size = new System.Drawing.Size(75, 23);
        this.ok.TabIndex = 3;
        this.ok.Text = "OK";
        this.ok.UseVisualStyleBackColor = true;
        this.ok.Click += new System.EventHandler(this.okClick);
        this.cancel.DialogResult = DialogResult.Cancel;
        this.cancel.Location = new System.Drawing.Point(307, 246);
        this.cancel.Name = "Cancel";
        this.cancel.Size = new System.Drawing.Size(75, 23);
        this.cancel.TabIndex = 4;
        this.cancel.Text = "Cancel";
        this.cancel.UseVisualStyleBackColor = true;
        this.AcceptButton = this.ok;
        this.CancelButton = this.cancel;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(394, 281);
        this.Controls.Add(this.searchLabel);
        this.Controls.Add(this.search);
        this.Controls.Add(this.results);
        this.Controls.Add(this.mark);
        this.Controls.Add(this.ok);
        this.Controls.Add(this.cancel);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "FindDialog";
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Find";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
