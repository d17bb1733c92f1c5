/*
 * Builds the menu page's whole view tree in code, without XAML. InitializeComponent registers
 * per-platform font names and a boolean inverter as page resources. It then stacks four grids
 * (register banners, consult cards, a cane intake card and a footer) under one shared busy
 * overlay. The grids are composed from small helpers: CreateTapArea binds a tap to a command path
 * on the inherited BindingContext, CreateCaption makes the labels, CreateCard layers a foreground
 * over a rounded background, and Place sets grid coordinates inline. IsBusy drives both the
 * overlay's visibility and the menu's disabled state.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Realms;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using mibeTec.Services;

namespace mibeTec.Views
{
    public partial class Menu : ContentPage
    {
        /// <summary>
        /// Text colours shared across sections, so a caption matches the colour theme of its banner
        /// or card.
        /// </summary>
        private static readonly Color GreenText = Color.FromHex("#004101");
        private static readonly Color WineText = Color.FromHex("#4C0914");
        private static readonly Color BrownText = Color.FromHex("#8C3F00");
        private static readonly Color BlueText = Color.FromHex("#001643");
        private static readonly Color GrayText = Color.FromHex("#6C6C6C");

        /// <summary>
        /// These are set while the consult and cane intake grids are built, so they stay null until
        /// InitializeComponent has run.
        /// </summary>
        private ImageButton btnConsultaTratos;
        private ImageButton btnConsultaHorasMaq;
        private ImageButton btnConsultaHorasParadas;
        private ImageButton btnConsultaHorasMaqF;
        private ImageButton btnConsultaEntradasCana;

        /// <summary>
        /// The resources are registered before any view is built. The OnPlatform values are then
        /// read as plain strings, using the implicit conversion to the running platform's value.
        /// For a platform other than Android or iOS, that value is the unset OnPlatform default.
        /// </summary>
        private void InitializeComponent()
        {
            var inverter = new NegateBooleanConverter();

            var boldFontResource = new OnPlatform<string>();
            boldFontResource.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "Nexa_Bold.otf" });
            boldFontResource.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "Nexa_Bold" });

            var normalFontResource = new OnPlatform<string>();
            normalFontResource.Platforms.Add(new On { Platform = new List<string> { "Android" }, Value = "Nexa_Light.otf" });
            normalFontResource.Platforms.Add(new On { Platform = new List<string> { "iOS" }, Value = "Nexa_Light" });

            Resources = new ResourceDictionary
            {
                { "inverter", inverter },
                { "BoldFont", boldFontResource },
                { "NormalFont", normalFontResource }
            };

            string boldFont = boldFontResource;
            string normalFont = normalFontResource;

            NavigationPage.SetHasNavigationBar(this, false);
            this.SetBinding(TitleProperty, "Title");
            BackgroundColor = Color.White;

            var menuStack = new StackLayout();
            menuStack.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: inverter));
            menuStack.Children.Add(CreateRegisterGrid(normalFont, boldFont));
            menuStack.Children.Add(CreateConsultGrid(normalFont, boldFont));
            menuStack.Children.Add(CreateCaneIntakeGrid(normalFont, boldFont));
            menuStack.Children.Add(CreateFooterGrid(boldFont));

            var pageGrid = new Grid { Padding = new Thickness(20) };
            pageGrid.Children.Add(menuStack);
            pageGrid.Children.Add(CreateBusyOverlay());

            Content = new ScrollView { Content = pageGrid };
        }

        /// <summary>
        /// A banner layout of four rows, each 90 high, over three equal star columns. Row 0 holds
        /// the logo across all columns. Each of rows 1 to 3 draws one banner from a stretched
        /// middle piece and two end caps, then adds a tap area over the whole row.
        /// </summary>
        private Grid CreateRegisterGrid(string normalFont, string boldFont)
        {
            var grid = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
            for (int i = 0; i < 4; i++)
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(90) });
            for (int i = 0; i < 3; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Passing a column span of 3 lets the logo cover the full grid width.
            grid.Children.Add(Place(new Image { Source = "logo2.png", Margin = new Thickness(0, 0, 0, 20), HeightRequest = 90 }, 0, 0, 3));

            // The middle piece spans all three columns but is inset 90 on each side, so that the
            // left and right caps in columns 0 and 2 can sit at its ends.
            grid.Children.Add(Place(new Image { Source = "r1m", Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(90, 0, 90, 0) }, 1, 0, 3));
            grid.Children.Add(Place(new Image { Source = "r1b", Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Start }, 1, 0));
            grid.Children.Add(Place(new Image { Source = "r1e", Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.End }, 1, 2));

            // This tap area is added after the banner images in the same cells, so it is drawn
            // above them and covers the whole row.
            var treatments = CreateTapArea("TratosCulturaisCommand");
            treatments.Margin = new Thickness(5);
            // The left margin of 70 keeps the text clear of the left cap. The negative top margin
            // on the next line pulls the second line up close under the first.
            treatments.Children.Add(CreateCaption("REGISTRAR", GreenText, 18, normalFont, false, new Thickness(70, 20, 0, 0)));
            treatments.Children.Add(CreateCaption("TRATOS CULTURAIS", GreenText, 18, boldFont, true, new Thickness(70, -13, 0, 0)));
            grid.Children.Add(Place(treatments, 1, 0, 3));

            grid.Children.Add(Place(new ImageButton { Source = "r2m", Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(90, 0, 90, 0) }, 2, 0, 3));
            grid.Children.Add(Place(new ImageButton { Source = "r2b", Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Start }, 2, 0));
            grid.Children.Add(Place(new ImageButton { Source = "r2e", Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.End }, 2, 2));

            var machineHours = CreateTapArea("HorasMaquinaCommand");
            machineHours.Margin = new Thickness(5);
            // This banner mirrors the first one: the margin of 70 is on the right, so its text
            // sits away from the right cap.
            machineHours.Children.Add(CreateCaption("REGISTRAR", WineText, 18, normalFont, false, new Thickness(0, 20, 70, 0)));
            machineHours.Children.Add(CreateCaption("HORAS MÁQUINA", WineText, 18, boldFont, true, new Thickness(0, -13, 70, 0)));
            grid.Children.Add(Place(machineHours, 2, 0, 3));

            grid.Children.Add(Place(new ImageButton { Source = "r1m", Aspect = Aspect.Fill, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = new Thickness(90, 0, 90, 0) }, 3, 0, 3));
            grid.Children.Add(Place(new ImageButton { Source = "ic_menu_producao_diaria", Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.Start }, 3, 0));
            grid.Children.Add(Place(new ImageButton { Source = "r1e", Aspect = Aspect.AspectFit, HorizontalOptions = LayoutOptions.End }, 3, 2));

            var production = CreateTapArea("ProducaoDiariaCommand");
            production.Margin = new Thickness(5);
            // A row FlexLayout puts both words on one line, unlike the other banners, which stack
            // their captions. The left margin of 110 keeps the words away from the left icon.
            var productionCaption = new FlexLayout
            {
                Direction = FlexDirection.Row,
                Margin = new Thickness(110, 0, 0, 0),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            productionCaption.Children.Add(CreateCaption("PRODUÇÃO ", BrownText, 18, boldFont, false, new Thickness(0)));
            productionCaption.Children.Add(CreateCaption("DIÁRIA", BrownText, 18, boldFont, true, new Thickness(0)));
            production.Children.Add(productionCaption);
            grid.Children.Add(Place(production, 3, 0, 3));

            return grid;
        }

        /// <summary>
        /// A 2×2 grid of consult cards, each row 80 high and the columns of equal width. Each card
        /// is a full-fill ImageButton background with a captioned tap area over it. Cards are
        /// placed row by row: (0,0), (0,1), (1,0), (1,1).
        /// </summary>
        private Grid CreateConsultGrid(string normalFont, string boldFont)
        {
            var grid = new Grid { Margin = new Thickness(0, 20, 0, 0) };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            btnConsultaTratos = new ImageButton { Source = "cons_trat_cult", Aspect = Aspect.Fill };
            var treatments = CreateTapArea("ConsultadeTratosCulturaisCommand");
            treatments.Children.Add(CreateCaption("CONSULTAR", Color.White, 18, normalFont, false, new Thickness(0, 10, 0, 0)));
            treatments.Children.Add(CreateCaption("TRATOS", Color.White, 18, boldFont, true, new Thickness(0, -13, 0, 0)));
            treatments.Children.Add(CreateCaption("CULTURAIS", Color.White, 18, boldFont, true, new Thickness(0, -13, 0, 0)));
            grid.Children.Add(Place(CreateCard(btnConsultaTratos, treatments), 0, 0));

            btnConsultaHorasMaq = new ImageButton { Source = "cons_horas_maq", Aspect = Aspect.Fill };
            var machineHours = CreateTapArea("ConsultadeHorasMaquinaCommand");
            machineHours.Children.Add(CreateCaption("CONSULTAR", WineText, 18, normalFont, false, new Thickness(0, 10, 0, 0)));
            machineHours.Children.Add(CreateCaption("HORAS", WineText, 18, boldFont, true, new Thickness(0, -13, 0, 0)));
            machineHours.Children.Add(CreateCaption("MÁQUINA", WineText, 18, boldFont, true, new Thickness(0, -13, 0, 0)));
            grid.Children.Add(Place(CreateCard(btnConsultaHorasMaq, machineHours), 0, 1));

            btnConsultaHorasParadas = new ImageButton { Source = "cons_horas_para", Aspect = Aspect.Fill };
            var stoppedHours = CreateTapArea("ConsultadeHorasParadasCommand");
            stoppedHours.Children.Add(CreateCaption("CONSULTAR", BrownText, 18, normalFont, false, new Thickness(0, 10, 0, 0)));
            stoppedHours.Children.Add(CreateCaption("HORAS", BrownText, 18, boldFont, true, new Thickness(0, -13, 0, 0)));
            stoppedHours.Children.Add(CreateCaption("PARADAS", BrownText, 18, boldFont, true, new Thickness(0, -13, 0, 0)));
            grid.Children.Add(Place(CreateCard(btnConsultaHorasParadas, stoppedHours), 1, 0));

            btnConsultaHorasMaqF = new ImageButton { Source = "cons_horas_final", Aspect = Aspect.Fill };
            var finishedHours = CreateTapArea("ConsultadeHorasFinalizadasCommand");
            // This card reverses the usual caption weights: the first two lines use the bold font
            // and the last line uses the normal one.
            finishedHours.Children.Add(CreateCaption("HORAS", BlueText, 18, boldFont, true, new Thickness(0, 10, 0, 0)));
            finishedHours.Children.Add(CreateCaption("MÁQUINA", BlueText, 18, boldFont, true, new Thickness(0, -13, 0, 0)));
            finishedHours.Children.Add(CreateCaption("FINALIZADAS", BlueText, 18, normalFont, false, new Thickness(0, -13, 0, 0)));
            grid.Children.Add(Place(CreateCard(btnConsultaHorasMaqF, finishedHours), 1, 1));

            return grid;
        }

        /// <summary>
        /// The columns are in a 1:2:1 ratio and the card sits in column 1, so it takes half the
        /// width, centred. For example, with 400 of width before spacing, the columns get 100, 200
        /// and 100.
        /// </summary>
        private Grid CreateCaneIntakeGrid(string normalFont, string boldFont)
        {
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            btnConsultaEntradasCana = new ImageButton { Source = "cons_prod_diaria", Aspect = Aspect.Fill };
            var caneIntake = CreateTapArea("ConsultadeEntradasCanaCommand");
            caneIntake.Children.Add(CreateCaption("CONSULTAR", BrownText, 18, normalFont, false, new Thickness(0, 10, 0, 0)));
            caneIntake.Children.Add(CreateCaption("PRODUÇÃO", BrownText, 18, boldFont, true, new Thickness(0, -13, 0, 0)));
            caneIntake.Children.Add(CreateCaption("DIÁRIA", BrownText, 18, boldFont, true, new Thickness(0, -13, 0, 0)));
            grid.Children.Add(Place(CreateCard(btnConsultaEntradasCana, caneIntake), 0, 1));

            return grid;
        }

        /// <summary>
        /// Three footer cards in a 1:2:1 single row: exit on the left, the wider sync card in the
        /// middle, and about on the right. Unlike the other sections, the backgrounds are plain
        /// Images.
        /// </summary>
        private Grid CreateFooterGrid(string boldFont)
        {
            var grid = new Grid { Margin = new Thickness(0, 20, 0, 0) };
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(70) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var exit = CreateCard(
                new Image { Source = "btn_exit", Aspect = Aspect.Fill },
                CreateFooterAction("SairCommand", "icon_exit.png", "SAIR", Color.White, boldFont));
            grid.Children.Add(Place(exit, 0, 0));

            var sync = CreateCard(
                new Image { Source = "btn_env_rec", Aspect = Aspect.Fill },
                CreateFooterAction("SincronizacaoCommand", "icon_upload.png", "ENVIAR/RECEBER", Color.White, boldFont));
            grid.Children.Add(Place(sync, 0, 1));

            var about = CreateCard(
                new Image { Source = "btn_sobre", Aspect = Aspect.Fill },
                CreateFooterAction("SobreCommand", "icon_info.png", "SOBRE", GrayText, boldFont));
            // Only this card gets a border, set on the Frame returned by CreateCard.
            about.BorderColor = Color.DarkGray;
            grid.Children.Add(Place(about, 0, 2));

            return grid;
        }

        /// <summary>
        /// The overlay is added after the menu stack in the same page grid cell, so it draws on top
        /// of it. It covers the menu with a translucent background while IsBusy is true. The
        /// spinner and the bound BusyMessage text are centred within it.
        /// </summary>
        private static StackLayout CreateBusyOverlay()
        {
            var overlay = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#BBFFFFFF")
            };
            // Both bindings use the inherited BindingContext. The overlay is visible exactly when
            // the menu stack is disabled through the inverter.
            overlay.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");

            var busyContent = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            var indicator = new ActivityIndicator
            {
                Color = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
            busyContent.Children.Add(indicator);

            var message = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            message.SetBinding(Label.TextProperty, "BusyMessage");
            busyContent.Children.Add(message);

            overlay.Children.Add(busyContent);
            return overlay;
        }

        /// <summary>
        /// A footer button face: a small icon with the caption just below it, both inside a tap
        /// area bound to the given command path.
        /// </summary>
        private static StackLayout CreateFooterAction(string commandPath, string icon, string text, Color textColor, string boldFont)
        {
            var action = CreateTapArea(commandPath);
            action.Children.Add(new Image { Source = icon, HeightRequest = 20, Margin = new Thickness(0, 15, 0, 0) });
            // The negative top margin of 5 tucks the text up against the icon, which has a 15 top
            // margin of its own.
            action.Children.Add(CreateCaption(text, textColor, 16, boldFont, true, new Thickness(0, -5, 0, 0)));
            return action;
        }

        /// <summary>
        /// Stacks the foreground over the background in a single grid cell. The foreground is added
        /// second, so it is drawn above the background and receives the taps. The Frame clips its
        /// content to the 15 corner radius, so the background image gets rounded corners. With zero
        /// margin and padding, the image fills the card edge to edge.
        /// </summary>
        private static Frame CreateCard(View background, View foreground)
        {
            var content = new Grid();
            content.Children.Add(Place(background, 0, 0));
            content.Children.Add(Place(foreground, 0, 0));

            return new Frame
            {
                CornerRadius = 15,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                IsClippedToBounds = true,
                Content = content
            };
        }

        /// <summary>
        /// The command is not resolved here. The binding looks up commandPath on whatever
        /// BindingContext the area inherits once it is in the page. The area fills its cell, so the
        /// whole cell responds to taps.
        /// </summary>
        private static StackLayout CreateTapArea(string commandPath)
        {
            var area = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0)
            };
            var tap = new TapGestureRecognizer();
            // The binding takes a string path, so the command name must match a property on the
            // BindingContext exactly.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            area.GestureRecognizers.Add(tap);
            return area;
        }

        /// <summary>
        /// All captions are centred. The bold flag adds FontAttributes.Bold on top of the chosen
        /// family, so a caption can use the bold font without being marked bold, as the production
        /// caption does.
        /// </summary>
        private static Label CreateCaption(string text, Color textColor, double fontSize, string fontFamily, bool bold, Thickness margin)
        {
            return new Label
            {
                Text = text,
                TextColor = textColor,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = fontSize,
                FontFamily = fontFamily,
                FontAttributes = bold ? FontAttributes.Bold : FontAttributes.None,
                Margin = margin
            };
        }

        /// <summary>
        /// Sets the grid attached properties and returns the same view, typed as passed in, so a
        /// placement can be written inline inside Children.Add.
        /// </summary>
        private static T Place<T>(T view, int row, int column, int columnSpan = 1) where T : View
        {
            Grid.SetRow(view, row);
            Grid.SetColumn(view, column);
            // A span of 1 is the grid default, so the attached property is only written when the
            // view must cover more than one column.
            if (columnSpan > 1)
                Grid.SetColumnSpan(view, columnSpan);
            return view;
        }
     
    }
}
