/*
 * Sets up the project detail page. The constructor loads the XAML layout, replaces the rich text
 * editor's toolbar with formatting buttons, keeps the page model taken from the binding context,
 * and defines how each tag is drawn as a chip. Each toolbar button runs an editor command built
 * from a HtmlEditorCommand value, and each chip's text, background and checked state come from
 * bindings on its tag item.
 */
using WelvaDor.Configuration;
using CalraNex.Models;
using CalraNex.PageModels;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Data.SqlClient;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Windows.ApplicationModel.Resources;
using CalraNex.Services;
using Syncfusion.Maui.Toolkit.TextInputLayout;

namespace CalraNex.Pages;

public partial class ProjectDetailPage : ContentPage
{
    /// <summary>
    /// Set only once, in the constructor, so a later change of BindingContext does not update it.
    /// </summary>
    private ProjectDetailPageModel? _model;

    public ProjectDetailPage()
	{
		// Must run first, because the named elements _ProjectEditor and TogglesContainer used
		// below are created by the XAML load.
		InitializeComponent();

        // Configure rich text editor toolbar items
        ConfigureEditorToolbar();

        // A null BindingContext gives null here, while an object of any other type makes the cast
        // throw.
        _model = (ProjectDetailPageModel)BindingContext;

        // The template is a factory, so each tag item gets its own chip, and the bindings resolve
        // against that item.
        TogglesContainer.ItemTemplate = new DataTemplate(() =>
        {
            // Show each tag as a chip
            var chip = new Syncfusion.Maui.Toolkit.Chips.SfChip();
            chip.SetBinding(Syncfusion.Maui.Toolkit.Chips.SfChip.TextProperty, new Binding("Title"));
            chip.SetBinding(Syncfusion.Maui.Toolkit.Chips.SfChip.BackgroundProperty, new Binding("DisplayColor"));
            chip.SetBinding(Syncfusion.Maui.Toolkit.Chips.SfChip.IsCheckedProperty, new Binding("IsOn"));

            // Configure chip appearance
            chip.CheckMarkColor = Colors.White;
            return chip;
        });
    }

    /// <summary>
    /// If the editor has no toolbar collection, the method returns early and the default toolbar is
    /// left as it is.
    /// </summary>
    private void ConfigureEditorToolbar()
    {
        // Clear default items and add custom ones
        if (this._ProjectEditor.ToolbarItems == null)
            return;

        // Clearing first means only the seven buttons added below remain, and running this setup
        // again does not create duplicates.
        this._ProjectEditor.ToolbarItems.Clear();

        // Add formatting buttons using vector graphics
        this._ProjectEditor.ToolbarItems.Add(new ToolbarItem
        {
            Text = "B",
            IconImageSource = "bold.svg",
            Command = new Command(() => this._ProjectEditor.ExecuteCommand(new HtmlEditorCommand(HtmlEditorCommand.Bold).ToString()))
        });

        this._ProjectEditor.ToolbarItems.Add(new ToolbarItem
        {
            Text = "I",
            IconImageSource = "italic.svg",
            Command = new Command(() => this._ProjectEditor.ExecuteCommand(new HtmlEditorCommand(HtmlEditorCommand.Italic).ToString()))
        });

        this._ProjectEditor.ToolbarItems.Add(new ToolbarItem
        {
            Text = "U",
            IconImageSource = "underline.svg",
            Command = new Command(() => this._ProjectEditor.ExecuteCommand(new HtmlEditorCommand(HtmlEditorCommand.Underline).ToString()))
        });

        this._ProjectEditor.ToolbarItems.Add(new ToolbarItem
        {
            Text = "S",
            IconImageSource = "strikethrough.svg",
            Command = new Command(() => this._ProjectEditor.ExecuteCommand(new HtmlEditorCommand(HtmlEditorCommand.Strikethrough).ToString()))
        });

        this._ProjectEditor.ToolbarItems.Add(new ToolbarItem
        {
            Text = "•",
            IconImageSource = "list_bulleted.svg",
            Command = new Command(() => this._ProjectEditor.ExecuteCommand(new HtmlEditorCommand(HtmlEditorCommand.BulletedList).ToString()))
        });

        this._ProjectEditor.ToolbarItems.Add(new ToolbarItem
        {
            Text = "1.",
            IconImageSource = "list_numbered.svg",
            Command = new Command(() => this._ProjectEditor.ExecuteCommand(new HtmlEditorCommand(HtmlEditorCommand.NumberedList).ToString()))
        });

        this._ProjectEditor.ToolbarItems.Add(new ToolbarItem
        {
            Text = "Link",
            IconImageSource = "link.svg",
            Command = new Command(x => this._ProjectEditor.ExecuteCommand(new HtmlEditorCommand(HtmlEditorCommand.Link).ToString()))
        });
    }
}
