using System;
using System.IO;
using System.Windows.Forms;

/// <summary>
/// Adds a marker at a point (pointindex -1) or edits the marker at pointindex, then sorts and saves
/// the markers.
/// </summary>
internal sealed class WaypointDialog : Form
{
    internal static int pointF;
    internal static int pointx;
    internal static int pointy;
    internal static int pointcat;
    internal static string pointdesc;
    internal static bool pointTown;
    internal static int pointindex;
    private System.ComponentModel.IContainer components;
    private Label placeLabel;
    private Label place;
    private Label categoryLabel;
    private ComboBox category;
    private Label descLabel;
    private TextBox desc;
    private CheckBox town;
    private Label fileLabel;
    private ComboBox file;
    private Button ok;
    private Button cancel;

    internal WaypointDialog()
    {
        InitializeComponent();
        place.Text = pointx + ", " + pointy + " (facet " + pointF + ")";
        for (int i = 0; i < MainForm.markers.categoryCount; i++)
        {
            category.Items.Add(MainForm.markers.categoryNames[i]);
        }
        category.SelectedIndex = pointcat;
        desc.Text = pointdesc;
        town.Checked = pointTown;
        for (int i = 0; i < MainForm.markers.sourceFileCount; i++)
        {
            if (!string.Equals(Path.GetFileName(MainForm.markers.sourceFiles[i]), "Categories.txt", StringComparison.OrdinalIgnoreCase))
            {
                file.Items.Add(MainForm.markers.sourceFiles[i]);
            }
        }
        file.SelectedIndex = 0;
        fileLabel.Visible = file.Visible = pointindex == -1;
    }

    private void okClick(object sender, EventArgs e)
    {
        MarkerStore markers = MainForm.markers;
        int i = pointindex;
        if (i == -1)
        {
            i = markers.objectCount;
            markers.objectCount += 1;
            markers.objects[i].fileid = Array.IndexOf(markers.sourceFiles, file.SelectedItem, 0, markers.sourceFileCount);
            markers.objects[i].file = markers.sourceFiles[markers.objects[i].fileid];
            markers.objects[i].x = pointx;
            markers.objects[i].y = pointy;
            markers.objects[i].facet = pointF;
        }
        markers.objects[i].category = category.SelectedIndex;
        markers.objects[i].desc = desc.Text;
        markers.objects[i].town = town.Checked;
        markers.SortObjects();
        markers.SaveObjects();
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
        this.placeLabel = new Label();
        this.place = new Label();
        this.categoryLabel = new Label();
        this.category = new ComboBox();
        this.descLabel = new Label();
        this.desc = new TextBox();
        this.town = new CheckBox();
        this.fileLabel = new Label();
        this.file = new ComboBox();
        this.ok = new Button();
        this.cancel = new Button();
        this.SuspendLayout();
        this.placeLabel.AutoSize = true;
        this.placeLabel.Location = new System.Drawing.Point(12, 15);
        this.placeLabel.Name = "placeLabel";
        this.placeLabel.Size = new System.Drawing.Size(51, 13);
        this.placeLabel.TabIndex = 7;
        this.placeLabel.Text = "Location:";
        this.place.AutoSize = true;
        this.place.Location = new System.Drawing.Point(82, 15);
        this.place.Name = "place";
        this.place.Size = new System.Drawing.Size(0, 13);
        this.place.TabIndex = 8;
        this.categoryLabel.AutoSize = true;
        this.categoryLabel.Location = new System.Drawing.Point(12, 42);
        this.categoryLabel.Name = "categoryLabel";
        this.categoryLabel.Size = new System.Drawing.Size(52, 13);
        this.categoryLabel.TabIndex = 9;
        this.categoryLabel.Text = "Category:";
        this.category.DropDownStyle = ComboBoxStyle.DropDownList;
        this.category.Location = new System.Drawing.Point(82, 39);
        this.category.Name = "category";
        this.category.Size = new System.Drawing.Size(200, 21);
        this.category.TabIndex = 0;
        this.descLabel.AutoSize = true;
        this.descLabel.Location = new System.Drawing.Point(12, 69);
        this.descLabel.Name = "descLabel";
        this.descLabel.Size = new System.Drawing.Size(63, 13);
        this.descLabel.TabIndex = 10;
        this.descLabel.Text = "Description:";
        this.desc.Location = new System.Drawing.Point(82, 66);
        this.desc.Name = "desc";
        this.desc.Size = new System.Drawing.Size(300, 20);
        this.desc.TabIndex = 1;
        this.town.AutoSize = true;
        this.town.Location = new System.Drawing.Point(82, 92);
        this.town.Name = "town";
        this.town.Size = new System.Drawing.Size(53, 17);
        this.town.TabIndex = 2;
        this.town.Text = "Town";
        this.town.UseVisualStyleBackColor = true;
        this.fileLabel.AutoSize = true;
        this.fileLabel.Location = new System.Drawing.Point(12, 118);
        this.fileLabel.Name = "fileLabel";
        this.fileLabel.Size = new System.Drawing.Size(26, 13);
        this.fileLabel.TabIndex = 11;
        this.fileLabel.Text = "File:";
        this.file.DropDownStyle = ComboBoxStyle.DropDownList;
        this.file.Location = new System.Drawing.Point(82, 115);
        this.file.Name = "file";
        this.file.Size = new System.Drawing.Size(300, 21);
        this.file.TabIndex = 3;
        this.ok.DialogResult = DialogResult.OK;
        this.ok.Location = new System.Drawing.Point(226, 146);
        this.ok.Name = "OK";
        this.ok.Size = new System.Drawing.Size(75, 23);
        this.ok.TabIndex = 4;
        this.ok.Text = "OK";
        this.ok.UseVisualStyleBackColor = true;
        this.ok.Click += new System.EventHandler(this.okClick);
        this.cancel.DialogResult = DialogResult.Cancel;
        this.cancel.Location = new System.Drawing.Point(307, 146);
        this.cancel.Name = "Cancel";
        this.cancel.Size = new System.Drawing.Size(75, 23);
        this.cancel.TabIndex = 5;
        this.cancel.Text = "Cancel";
        this.cancel.UseVisualStyleBackColor = true;
        this.AcceptButton = this.ok;
        this.CancelButton = this.cancel;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = AutoScaleMode.Font;
        this.ClientSize = new System.Drawing.Size(394, 181);
        this.Controls.Add(this.placeLabel);
        this.Controls.Add(this.place);
        this.Controls.Add(this.categoryLabel);
        this.Controls.Add(this.category);
        this.Controls.Add(this.descLabel);
        this.Controls.Add(this.desc);
        this.Controls.Add(this.town);
        this.Controls.Add(this.fileLabel);
        this.Controls.Add(this.file);
        this.Controls.Add(this.ok);
        this.Controls.Add(this.cancel);
        this.FormBorderStyle = FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "WaypointDialog";
        this.StartPosition = FormStartPosition.CenterParent;
        this.Text = "Marker";
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
