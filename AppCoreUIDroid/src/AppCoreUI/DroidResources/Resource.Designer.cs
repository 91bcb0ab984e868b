#pragma warning disable 1591

namespace AppCoreUI.DroidResources {

	/// <summary>Resource ids of the resources under AppCoreUIDroid/Resources.</summary>
	public partial class Resource {
		
		public partial class Attribute {
			
			private Attribute() {
			}
			
			public const int olo_color_background = 0x7f030000;
			public const int olo_color_body_accent = 0x7f030001;
			public const int olo_color_body_text = 0x7f030002;
			public const int olo_color_header_text = 0x7f030003;
			public const int olo_color_menu_background = 0x7f030004;
			public const int olo_color_spo_border = 0x7f030005;
		}
		
		public partial class Color {
			
			private Color() {
			}
			
			public const int apple = 0x7f050000;
			public const int facebook = 0x7f050001;
			public const int google = 0x7f050002;
		}
		
		public partial class Drawable {
			
			private Drawable() {
			}
			
			public const int alert = 0x7f070000;
			public const int arrow_back = 0x7f070001;
			public const int basket = 0x7f070002;
			public const int close = 0x7f070003;
			public const int ImageFlipper_PageIndicator = 0x7f070004;
			public const int ImageFlipper_PageIndicatorCurrent = 0x7f070005;
			public const int list = 0x7f070006;
			public const int login_apple = 0x7f070007;
			public const int login_facebook = 0x7f070008;
			public const int login_google = 0x7f070009;
			public const int mainmenu_bottom = 0x7f07000a;
			public const int map = 0x7f07000b;
			public const int menu = 0x7f07000c;
			public const int offers_noresults = 0x7f07000d;
		}
		
		public partial class Id {
			
			private Id() {
			}
			
			public const int AddTipButton = 0x7f090000;
			public const int ApplyOfferButton = 0x7f090001;
			public const int AppRoot = 0x7f090002;
			public const int BusinessCalendarContainer = 0x7f090003;
			public const int BusinessCalendarIndicator = 0x7f090004;
			public const int ButtonContainer = 0x7f090005;
			public const int ButtonRewards = 0x7f090006;
			public const int Category = 0x7f090007;
			public const int CategoryList = 0x7f090008;
			public const int CheckIn = 0x7f090009;
			public const int checkin_tutorial = 0x7f09000a;
			public const int CloseModal = 0x7f09000b;
			public const int ConfirmNewPassword = 0x7f09000c;
			public const int ContactOptionsItem = 0x7f09000d;
			public const int ContentFrame = 0x7f09000e;
			public const int Continue = 0x7f09000f;
			public const int CouponInfo = 0x7f090010;
			public const int CurbsideCalendarContainer = 0x7f090011;
			public const int CurbsideCalendarIndicator = 0x7f090012;
			public const int Day = 0x7f090013;
			public const int DeliveryAddressContainer = 0x7f090014;
			public const int DeliveryAddressDescription = 0x7f090015;
			public const int DeliveryCalendarContainer = 0x7f090016;
			public const int DeliveryCalendarIndicator = 0x7f090017;
			public const int DeliveryModeContainer = 0x7f090018;
			public const int DeliveryModeDescription = 0x7f090019;
			public const int DineInCalendarContainer = 0x7f09001a;
			public const int DineInCalendarIndicator = 0x7f09001b;
			public const int dispatch_deliverychargedescription = 0x7f09001c;
			public const int DisplayGroupOptionName = 0x7f09001d;
			public const int DisplayText = 0x7f09001e;
			public const int DrawerLayout = 0x7f09001f;
			public const int DriveThruCalendarContainer = 0x7f090020;
			public const int DriveThruCalendarIndicator = 0x7f090021;
			public const int Edit = 0x7f090022;
			public const int Email = 0x7f090023;
			public const int EmailAddress = 0x7f090024;
			public const int EmptyOffersContainer = 0x7f090025;
			public const int ExtendedToolbarContentFrame = 0x7f090026;
			public const int ExternalProviders = 0x7f090027;
			public const int FavoriteIcon = 0x7f090028;
			public const int FavoriteItemContainer = 0x7f090029;
			public const int FirstInlineButton = 0x7f09002a;
			public const int FirstName = 0x7f09002b;
			public const int HomeMenuList = 0x7f09002c;
			public const int Hours = 0x7f09002d;
			public const int HoursContainer = 0x7f09002e;
			public const int Image = 0x7f09002f;
			public const int ImageViewIcon = 0x7f090030;
			public const int Incrementer = 0x7f090031;
			public const int InlineHighlight = 0x7f090032;
			public const int LastName = 0x7f090033;
			public const int LeftBorder = 0x7f090034;
			public const int LinearLayoutItems = 0x7f090035;
			public const int LinearLayoutPageIndicator = 0x7f090036;
			public const int LinearLayoutTip = 0x7f090037;
			public const int ListView = 0x7f090038;
			public const int LocationTabs = 0x7f090039;
			public const int LogoutItem = 0x7f09003a;
			public const int MainAppContainer = 0x7f09003b;
			public const int MainMenuFrame = 0x7f09003c;
			public const int MainMenuList = 0x7f09003d;
			public const int Message = 0x7f09003e;
			public const int ModalFragmentContainer = 0x7f09003f;
			public const int ModalFragmentRoot = 0x7f090040;
			public const int ModalPopupRoot = 0x7f090041;
			public const int ModalScrim = 0x7f090042;
			public const int NewPassword = 0x7f090043;
			public const int NoFavorites = 0x7f090044;
			public const int NoRecents = 0x7f090045;
			public const int NoResultsImage = 0x7f090046;
			public const int OffersList = 0x7f090047;
			public const int OptionDivider = 0x7f090048;
			public const int OptionGroupDescription = 0x7f090049;
			public const int OptionGroups = 0x7f09004a;
			public const int OptionSlider = 0x7f09004b;
			public const int ParkingLocationMaxLength = 0x7f09004c;
			public const int Password = 0x7f09004d;
			public const int PasswordItem = 0x7f09004e;
			public const int PaymentOptionsContainer = 0x7f09004f;
			public const int phoneinput = 0x7f090050;
			public const int QuantifiableOptions = 0x7f090051;
			public const int RecentOrdersList = 0x7f090052;
			public const int RemainingBalance = 0x7f090053;
			public const int RewardsContainer = 0x7f090054;
			public const int SearchLocations = 0x7f090055;
			public const int SearchLocationsAdaLabel = 0x7f090056;
			public const int SecondInlineButton = 0x7f090057;
			public const int SectionHeader = 0x7f090058;
			public const int SelectableOptions = 0x7f090059;
			public const int SelectedOverlay = 0x7f09005a;
			public const int ShowBusinessCalendar = 0x7f09005b;
			public const int ShowCurbsideCalendar = 0x7f09005c;
			public const int ShowCurrentBasket = 0x7f09005d;
			public const int ShowDeliveryCalendar = 0x7f09005e;
			public const int ShowDineInCalendar = 0x7f09005f;
			public const int ShowDriveThruCalendar = 0x7f090060;
			public const int SubOptionsDescriptionLayout = 0x7f090061;
			public const int SubtotalRow = 0x7f090062;
			public const int TextAppliedRewards = 0x7f090063;
			public const int TextViewDescription = 0x7f090064;
			public const int TextViewProductName = 0x7f090065;
			public const int ThirdInlineButton = 0x7f090066;
			public const int Title = 0x7f090067;
			public const int Toolbar = 0x7f090068;
			public const int ToolbarContainer = 0x7f090069;
			public const int UserInfoItem = 0x7f09006a;
			public const int VendorProductFooter = 0x7f09006b;
			public const int VersionDeprecation = 0x7f09006c;
			public const int ViewPager = 0x7f09006d;
			public const int WantedTimeContainer = 0x7f09006e;
			public const int WantedTimeDescription = 0x7f09006f;
			public const int WarningIcon = 0x7f090070;
			public const int WarningLabel = 0x7f090071;
			public const int WebView = 0x7f090072;
		}
		
		public partial class Layout {
			
			private Layout() {
			}
			
			public const int AppContainer = 0x7f0c0000;
			public const int Checkout_Basket = 0x7f0c0001;
			public const int Checkout_Basket_Item = 0x7f0c0002;
			public const int Checkout_BasketCustomFields = 0x7f0c0003;
			public const int Checkout_CheckIn = 0x7f0c0004;
			public const int Checkout_CollectPhoneNumber = 0x7f0c0005;
			public const int Checkout_CustomField_Item = 0x7f0c0006;
			public const int Checkout_CustomFee_Item = 0x7f0c0081;
			public const int Checkout_GuestUserInfo = 0x7f0c0007;
			public const int Checkout_LoyaltyRewards = 0x7f0c0008;
			public const int Checkout_ManualFireCustomFields = 0x7f0c0009;
			public const int Checkout_ManualFireHandoffChoices = 0x7f0c000a;
			public const int Checkout_ManualFireHandoffChoices_Item = 0x7f0c000b;
			public const int Checkout_OrderPlaced = 0x7f0c000c;
			public const int Checkout_OrderSetup = 0x7f0c000d;
			public const int Checkout_OrderSetup_AddressItem = 0x7f0c000e;
			public const int Checkout_PaymentOptions = 0x7f0c000f;
			public const int Checkout_PaymentOptions_Item = 0x7f0c0080;
			public const int Checkout_PayWithBillingAccount = 0x7f0c0010;
			public const int Checkout_PayWithExternal = 0x7f0c0011;
			public const int Checkout_PayWithNewCreditCard = 0x7f0c0012;
			public const int Checkout_PayWithNewGiftCard = 0x7f0c0013;
			public const int Checkout_PayWithPayInStore = 0x7f0c0014;
			public const int Checkout_PlaceOrder = 0x7f0c0015;
			public const int Checkout_TipView = 0x7f0c0016;
			public const int Checkout_Upsell = 0x7f0c0017;
			public const int Checkout_Upsell_Group = 0x7f0c0018;
			public const int Checkout_Upsell_Item = 0x7f0c0019;
			public const int EmptyExtendedToolbar = 0x7f0c001a;
			public const int EmptyFooter = 0x7f0c001b;
			public const int Feedback_Category = 0x7f0c001c;
			public const int Feedback_Context = 0x7f0c001d;
			public const int Feedback_GuestSubmission = 0x7f0c001e;
			public const int Feedback_Submitted = 0x7f0c001f;
			public const int Feedback_Target = 0x7f0c0020;
			public const int Feedback_UserSubmission = 0x7f0c0021;
			public const int Home = 0x7f0c0022;
			public const int Home_HeroImage = 0x7f0c0023;
			public const int MainMenu = 0x7f0c0024;
			public const int Menu_Item = 0x7f0c0025;
			public const int Menu_Item_VendorLocation = 0x7f0c0026;
			public const int ModalContainerFragment = 0x7f0c0027;
			public const int Platform_ImageFlipper = 0x7f0c0028;
			public const int SubMenu = 0x7f0c0029;
			public const int User_AddNewDeliveryAddress = 0x7f0c002a;
			public const int User_CreateAccount = 0x7f0c002b;
			public const int User_DeliveryAddresses = 0x7f0c002c;
			public const int User_DeliveryAddresses_Item = 0x7f0c002d;
			public const int User_DispatchStatus = 0x7f0c002e;
			public const int User_DispatchSummary = 0x7f0c002f;
			public const int User_DispatchSummary_Item = 0x7f0c0030;
			public const int User_Favorites = 0x7f0c0031;
			public const int User_Favorites_Item = 0x7f0c0070;
			public const int User_ForgotPassword = 0x7f0c0032;
			public const int User_Login = 0x7f0c0033;
			public const int User_Login_ExternalLogin = 0x7f0c0034;
			public const int User_Login_ExternalProviderItem = 0x7f0c0035;
			public const int User_Menu = 0x7f0c0036;
			public const int User_OfferDetails = 0x7f0c0037;
			public const int User_OffersList = 0x7f0c0038;
			public const int User_OffersListItem = 0x7f0c0039;
			public const int User_OrderDetails = 0x7f0c003a;
			public const int User_OrderDetails_Product = 0x7f0c0071;
			public const int User_RecentOrders = 0x7f0c003b;
			public const int User_RecentOrders_Item = 0x7f0c003c;
			public const int User_UpdateContactOptions = 0x7f0c003d;
			public const int User_UpdatePassword = 0x7f0c003e;
			public const int User_UpdateUserInfo = 0x7f0c003f;
			public const int Vendor_Category = 0x7f0c0040;
			public const int Vendor_Category_ProductItem = 0x7f0c0041;
			public const int Vendor_EditBasketProduct = 0x7f0c0042;
			public const int Vendor_FindLocations = 0x7f0c0043;
			public const int Vendor_FindLocations_Item = 0x7f0c0044;
			public const int Vendor_FindLocations_Toolbar = 0x7f0c0045;
			public const int Vendor_GetLocationResult = 0x7f0c0046;
			public const int Vendor_Info = 0x7f0c0047;
			public const int Vendor_Info_WorkingHours = 0x7f0c0048;
			public const int Vendor_LegendAndDisclaimers = 0x7f0c0049;
			public const int Vendor_LocationFilter = 0x7f0c004a;
			public const int Vendor_LocationFilter_Item = 0x7f0c004b;
			public const int Vendor_NestedOptions = 0x7f0c004c;
			public const int Vendor_NotifyOrderingAvailable = 0x7f0c004d;
			public const int Vendor_OptionGroup_CustomFieldItem = 0x7f0c004e;
			public const int Vendor_OptionGroup_Header = 0x7f0c004f;
			public const int Vendor_OptionGroup_NonOrderingOptionItem = 0x7f0c0050;
			public const int Vendor_OptionGroup_SelectableOptionGroupItem = 0x7f0c0051;
			public const int Vendor_OptionGroup_SelectableOptionItem = 0x7f0c0052;
			public const int Vendor_OptionGroup_SelectableOptionItem_ImageGrid = 0x7f0c0053;
			public const int Vendor_OptionGroup_SelectableOptionItem_Inline_List = 0x7f0c0054;
			public const int Vendor_OptionGroup_SelectableOptionItem_List = 0x7f0c0055;
			public const int Vendor_OptionGroup_SelectableOptionItem_TextGrid = 0x7f0c0056;
			public const int Vendor_Product = 0x7f0c0057;
			public const int Vendor_Product_Footer = 0x7f0c0058;
			public const int Vendor_QuantifiableOptions = 0x7f0c0059;
			public const int Vendor_QuantifiableOptions_Footer = 0x7f0c005a;
			public const int Vendor_QuantifiableOptions_Option = 0x7f0c005b;
			public const int Vendor_SelectableOptions = 0x7f0c005c;
			public const int Vendor_VendorLocation = 0x7f0c005d;
			public const int Vendor_VendorMenu = 0x7f0c005e;
			public const int Vendor_VendorMenu_CategoryItem = 0x7f0c005f;
			public const int Vendor_VendorMenu_CustomerFacingMessage_Item = 0x7f0c0060;
			public const int WebView = 0x7f0c0061;
			public const int Vendor_FindLocations_TabItem = 0x7f0c0062;
			public const int Checkout_LoyaltyRewards_Item = 0x7f0c0063;
		}
		
		public partial class Menu {
			
			private Menu() {
			}
			
			public const int CurrentBasket = 0x7f0d0000;
			public const int ModalDialog = 0x7f0d0001;
			public const int VersionDeprecationWarning = 0x7f0d0002;
		}
		
		public partial class Mipmap {
			
			private Mipmap() {
			}
			
			public const int icon = 0x7f0e0000;
		}
		
		public partial class String {
			
			private String() {
			}
			
			public const int AppName = 0x7f0f0000;
			public const int CloseMenu = 0x7f0f0001;
			public const int DataScheme = 0x7f0f0002;
			public const int OpenMenu = 0x7f0f0003;
		}
		
		public partial class Style {
			
			private Style() {
			}
			
			public const int AppTheme = 0x7f1000e8;
		}
		
		public partial class Transition {
			
			private Transition() {
			}
			
			public const int ChangeBounds = 0x7f110000;
			public const int ChangeBoundsSlideTop = 0x7f110001;
			public const int Fade = 0x7f110002;
			public const int ReplaceToolbar = 0x7f110003;
			public const int ScaleFade = 0x7f110004;
			public const int SlideLeft = 0x7f110005;
			public const int SlideRight = 0x7f110006;
		}
	}
}
#pragma warning restore 1591
