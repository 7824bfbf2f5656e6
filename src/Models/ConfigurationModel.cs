/*
 * Carries the admin settings form for a hosted-checkout payment plugin between controller and
 * view. Each store setting is paired with a boolean _OverrideForStore flag. Settings chosen from a
 * list carry their options beside the chosen value. The type holds data only, and the constructor
 * is its only logic.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Models
{
    public record ConfigurationModel : BaseNopModel, ISettingsModel
	{
		/// <summary>
		/// Starts the three widget-zone option lists empty so a view can enumerate them before they
		/// are filled. The four SelectList properties get no such default and stay null until
		/// assigned.
		/// </summary>
		public ConfigurationModel()
		{
			AvailableWidgetZoneShoppingCarts = new List<SelectListItem>();
			AvailableWidgetProductDetailsPages = new List<SelectListItem>();
			AvailableWidgetProductBoxs = new List<SelectListItem>();
		}
		
		/// <summary>
		/// Identifies which store scope the form is showing, and the _OverrideForStore flags are
		/// read relative to this scope.
		/// </summary>
		public int ActiveStoreScopeConfiguration { get; set; }

		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.MerchantId")]
		public string MerchantId { get; set; }
		/// <summary>
		/// Each _OverrideForStore flag tells whether its paired setting is kept for the active
		/// store rather than taken from the shared value.
		/// </summary>
		public bool MerchantId_OverrideForStore { get;set; }

		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.PublicKey")]
		public string PublicKey { get; set; }
		public bool PublicKey_OverrideForStore { get; set; }


		/// <summary>
		/// DataType.Password marks the key for rendering as a masked input, so the value is not
		/// shown in plain text on the form.
		/// </summary>
		[DataType(DataType.Password)]
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.PrivateKey")]
		public string PrivateKey { get; set; }
		public bool PrivateKey_OverrideForStore { get; set; }


		/// <summary>
		/// The mode is held as an int id, and CountryAPIModeValues supplies the choices. The same
		/// id-plus-SelectList pairing repeats for transact mode, create-order mode and both
		/// promotional message settings.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.CountryAPIMode")]
		public int CountryAPIModeId { get; set; }
		public bool CountryAPIModeId_OverrideForStore { get; set; }
		public SelectList CountryAPIModeValues { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.UseSandbox")]
		public bool UseSandbox { get; set; }
		public bool UseSandbox_OverrideForStore { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.TransactMode")]
		public int TransactModeId { get; set; }
		public bool TransactModeId_OverrideForStore { get; set; }
		public SelectList TransactModeValues { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.CreateOrderMode")]
		public int CreateOrderModeId { get; set; }
		public bool CreateOrderModeId_OverrideForStore { get; set; }
		public SelectList CreateOrderModeValues { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.SkipPaymentInfo")]
		public bool SkipPaymentInfo { get; set; }
		public bool SkipPaymentInfo_OverrideForStore { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.EnableOnShoppingCart")]
		public bool EnableOnShoppingCart { get; set; }
		public bool EnableOnShoppingCart_OverrideForStore { get; set; }


		/// <summary>
		/// Widget-zone settings are strings picked from the matching Available list, which the
		/// constructor makes non-null.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.WidgetZoneShoppingCart")]
		public string WidgetZoneShoppingCart { get; set; }
		public bool WidgetZoneShoppingCart_OverrideForStore { get; set; }
		public IList<SelectListItem> AvailableWidgetZoneShoppingCarts { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.EnableOnProductDetailsPage")]
		public bool EnableOnProductDetailsPage { get; set; }
		public bool EnableOnProductDetailsPage_OverrideForStore { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.WidgetProductDetailsPage")]
		public string WidgetProductDetailsPage { get; set; }
		public bool WidgetProductDetailsPage_OverrideForStore { get; set; }
		public IList<SelectListItem> AvailableWidgetProductDetailsPages { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.EnableOnProductBox")]
		public bool EnableOnProductBox { get; set; }
		public bool EnableOnProductBox_OverrideForStore { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.WidgetProductBox")]
		public string WidgetProductBox { get; set; }
		public bool WidgetProductBox_OverrideForStore { get; set; }
		public IList<SelectListItem> AvailableWidgetProductBoxs { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.PromotionalMessageTheme")]
		public int PromotionalMessageThemeId { get; set; }
		public bool PromotionalMessageThemeId_OverrideForStore { get; set; }
		public SelectList PromotionalMessageThemeValues { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.PromotionalMessageType")]
		public int PromotionalMessageTypeId { get; set; }
		public bool PromotionalMessageTypeId_OverrideForStore { get; set; }
		public SelectList PromotionalMessageTypeValues { get; set; }


		/// <summary>
		/// Nullable, so an empty input binds to null instead of zero, keeping an unset value
		/// distinct from 0.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.MinimumSubTotalAmount")]
		public decimal? MinimumSubTotalAmount { get; set; }
		public bool MinimumSubTotalAmount_OverrideForStore { get; set; }


		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.AdditionalFee")]
		public decimal AdditionalFee { get; set; }
		public bool AdditionalFee_OverrideForStore { get; set; }


		/// <summary>
		/// A bool flag paired with the decimal AdditionalFee above, and the fee amount itself is
		/// held only in AdditionalFee.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.AdditionalFeePercentage")]
		public bool AdditionalFeePercentage { get; set; }
		public bool AdditionalFeePercentage_OverrideForStore { get; set; }
		
		/// <summary>
		/// From here down the settings have no _OverrideForStore flag, so the form offers no
		/// per-store choice for them.
		/// </summary>
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.showDebugInfo")]
		public bool showDebugInfo { get; set; }
		
		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.SerialNumber")]
		public string SerialNumber { get; set; }

		[NopResourceDisplayName("Admin.MelveVo.Plugin.Payments.SezzleHostedCheckout.StoreUrl")]
		public string StoreUrl { get; set; }
		/// <summary>
		/// LicenseStatus and TrialPeriodEnd carry no display-name attribute. TrialPeriodEnd is a
		/// string, so any date it holds arrives already formatted as text.
		/// </summary>
		public LicenseStatus LicenseStatus { get; set; }
		public string TrialPeriodEnd { get; set; }
	}
}
