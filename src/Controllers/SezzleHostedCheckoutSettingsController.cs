/*
 * Serves the admin configuration page for a payment plugin. The GET action loads the settings for
 * the store scope picked in the admin, marks which values have store-specific overrides, fills the
 * widget-zone dropdowns from a zone list file and renders the plugin's own view. The POST action
 * copies the form onto the settings, saves two values for all stores and the rest per store scope,
 * clears the setting caches, then re-renders through the GET action. Other actions clear or
 * download the ZENDATRALogger log file or ask TestDataPlugin to renew a trial, each redirecting
 * back with notifications that survive the redirect.
 */
using System.Xml;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Domain;
using MelveVo.Plugin.Payments.SezzleHostedCheckout.Models;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Localization;
using Nop.Core.Infrastructure;
using Nop.Services;
using Nop.Services.Configuration;
using Nop.Services.Helpers;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Controllers;
using Nop.Web.Framework;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Mvc.Filters;

namespace MelveVo.Plugin.Payments.SezzleHostedCheckout.Controllers
{
    /// <summary>
    /// Every public action carries the manage-payment-methods permission check, so no action here
    /// runs for an admin without that permission.
    /// </summary>
    public class SezzleHostedCheckoutSettingsController : BaseAdminController
    {
        #region Fields

        #region -> Nop Service

        private readonly ISettingService settingService;
        private readonly IStaticCacheManager staticCacheManager;
        private readonly IPermissionService permissionService;
        private readonly ILocalizationService localizationService;
        private readonly INotificationService notificationService;
        private readonly IStoreContext storeContext;
        private readonly IStoreService storeService;
        private readonly IWebHelper webHelper;
        private readonly ILogger logger;

        #endregion

        #region -> ExportImport Service
        #endregion

        #region -> Custom
        /// <summary>
        /// Supplies the status values shown on the page (GetLicenseStatusAsync, GetStoreUrlAsync,
        /// GetTrialPeriodEnd), the notice from RenderActivationForecast and the trial renewal used
        /// by ExtendTrial.
        /// </summary>
        private readonly TestDataPlugin testDataPlugin;

        private readonly ZENDATRALogger zendatraLogger;
        /// <summary>
        /// Taken once from the injected settings when the controller is built, so saving a new
        /// showDebugInfo in a POST does not change logging for the rest of that same request.
        /// </summary>
        private bool debugMode;
        #endregion

        #endregion

        #region ctor
        public SezzleHostedCheckoutSettingsController(
            ISettingService settingService, IStaticCacheManager staticCacheManager, IPermissionService permissionService,
            ILocalizationService localizationService, INotificationService notificationService,
            IStoreContext storeContext, IStoreService storeService, IWebHelper webHelper, ILogger logger,
            SezzleHostedCheckoutSettings sezzleHostedCheckoutSettings, TestDataPlugin testDataPlugin, ZENDATRALogger zendatraLogger)
        {
            #region -> Nop Service

            this.settingService = settingService;
            this.staticCacheManager = staticCacheManager;
            this.permissionService = permissionService;
            this.localizationService = localizationService;
            this.notificationService = notificationService;
            this.storeContext = storeContext;
            this.storeService = storeService;
            this.webHelper = webHelper;
            this.logger = logger;
            #endregion

            #region -> ExportImport Service
            #endregion

            #region -> Custom
            this.testDataPlugin = testDataPlugin;

            // The settings instance is read here and not kept; the actions load their own copy for
            // the active store scope.
            this.debugMode = sezzleHostedCheckoutSettings.showDebugInfo;
            this.zendatraLogger = zendatraLogger;
            #endregion
        }
        #endregion

        #region ctor Methods

        #region -> Private

        #region -> Log
        /// <summary>
        /// Writes to the plugin log only when debugMode was on at construction, otherwise the
        /// message is dropped with no other output.
        /// </summary>
        private async Task Log(string message)
        {
            if (this.debugMode)
            {
                await this.zendatraLogger.LogMessageAsync(message);
            }
        }
        #endregion

        #region -> Data Set
        /// <summary>
        /// Returns every text node of the zone list file in document order, ignoring element names,
        /// so content like &lt;z&gt;a&lt;/z&gt;&lt;z&gt;b&lt;/z&gt; yields ["a", "b"]. A missing or
        /// malformed file is logged through the Nop logger instead of thrown, and any zones read
        /// before the failure are still returned.
        /// </summary>
        private async Task<IList<string>> GetWidgetZones()
        {
            List<string> lstWidgetZones = new List<string>();
            try
            {
                // MapPath turns the plugin-relative path into a physical path under the
                // application root before the reader opens it.
                using (XmlTextReader textReader = new XmlTextReader(EngineContext.Current.Resolve<INopFileProvider>().MapPath(PluginLog.Folder + "/ZoneList.txt")))
                {
                    // With no resolver, DTDs and external entities in the file are not fetched
                    // while reading.
                    textReader.XmlResolver = null;
                    while (textReader.Read())
                    {
                        switch (textReader.NodeType)
                        {
                            // Only text content becomes a zone name; the element and end-element
                            // cases below do nothing and exist just to name the node types being
                            // skipped.
                            case XmlNodeType.Text:
                                lstWidgetZones.Add(textReader.Value);
                                break;
                            case XmlNodeType.Element:
                                break;
                            case XmlNodeType.EndElement:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await this.logger.ErrorAsync(ex.Message, ex);
            }

            return lstWidgetZones;
        }
        #endregion

        #region -> Notification
        /// <summary>
        /// Persisting by default keeps the message for the next request, which lets notifications
        /// raised before a RedirectToAction still appear on the Configure page.
        /// </summary>
        private void ErrorNotification(string message, bool persistForTheNextRequest = true)
        {
            this.notificationService.ErrorNotification(message, persistForTheNextRequest);
        }

        private void SuccessNotification(string message, bool persistForTheNextRequest = true)
        {
            this.notificationService.SuccessNotification(message, persistForTheNextRequest);
        }
        #endregion

        #region -> Render

        /// <summary>
        /// Builds a path relative to the plugin folder, so "Configure" becomes PluginLog.Folder +
        /// "/Views/Configure.cshtml", letting the view be found outside the usual view locations.
        /// </summary>
        private string GetViewName(string viewName)
        {
            return PluginLog.Folder + "/Views/" + viewName + ".cshtml";
        }

        /// <summary>
        /// Shows the TestDataPlugin message as an error notification only when it is non-empty; a
        /// null or empty message adds nothing.
        /// </summary>
        private async Task RenderActivationForecast()
        {
            string strMsg = await this.testDataPlugin.GetMessageAboutLicenceAsync();
            if (!string.IsNullOrEmpty(strMsg))
            {
                this.ErrorNotification(strMsg);
            }
        }
        #endregion

        #endregion

        #endregion

        #region Methods

        #region Configure
        [CheckPermission(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS)]
        public async Task<IActionResult> Configure()
        {
            // Runs on every GET, including the re-render at the end of the POST action, before any
            // settings are read.
            await InstallLocaleResources.UpdateAsync();

            // Load Settings
            int intStoreId = await this.storeContext.GetActiveStoreScopeConfigurationAsync();
            // A store id of 0 means the all-stores scope; for a positive id the loaded values
            // include that store's overrides layered over the shared ones.
            var settings = await this.settingService.LoadSettingAsync<SezzleHostedCheckoutSettings>(intStoreId);

            string storeUrl = this.webHelper.GetStoreLocation();
            if (intStoreId > 0)
            {
                Nop.Core.Domain.Stores.Store objStore = await this.storeService.GetStoreByIdAsync(intStoreId);
                storeUrl = objStore.Url.Trim();
            }

            // PrivateKey is deliberately absent from the model, so the stored key is never sent
            // back to the page and the POST treats a blank key as "keep the current one".
            var model = new ConfigurationModel
            {
                ActiveStoreScopeConfiguration = intStoreId,
                MerchantId = settings.MerchantId,
                PublicKey = settings.PublicKey,
                CountryAPIModeId = (int)settings.CountryAPIMode,
                CountryAPIModeValues = await settings.CountryAPIMode.ToSelectListAsync(),
                TransactModeId = (int)settings.TransactMode,
                TransactModeValues = await settings.TransactMode.ToSelectListAsync(),
                UseSandbox = settings.UseSandbox,
                AdditionalFee = settings.AdditionalFee,
                AdditionalFeePercentage = settings.AdditionalFeePercentage,
                CreateOrderModeId = (int)settings.CreateOrderMode,
                CreateOrderModeValues = await settings.CreateOrderMode.ToSelectListAsync(),
                SkipPaymentInfo = settings.SkipPaymentInfo,
                EnableOnShoppingCart = settings.EnableOnShoppingCart,
                EnableOnProductDetailsPage = settings.EnableOnProductDetailsPage,
                EnableOnProductBox = settings.EnableOnProductBox,
                WidgetZoneShoppingCart = settings.WidgetZoneShoppingCart,
                WidgetProductDetailsPage = settings.WidgetProductDetailsPage,
                WidgetProductBox = settings.WidgetProductBox,
                PromotionalMessageThemeId = (int)settings.PromotionalMessageTheme,
                PromotionalMessageThemeValues = await settings.PromotionalMessageTheme.ToSelectListAsync(),
                PromotionalMessageTypeId = (int)settings.PromotionalMessageType,
                PromotionalMessageTypeValues = await settings.PromotionalMessageType.ToSelectListAsync(),
                MinimumSubTotalAmount = settings.MinimumSubTotalAmount,
                showDebugInfo = settings.showDebugInfo,
                SerialNumber = settings.SerialNumber
            };

            // These three values come from TestDataPlugin rather than the settings and are
            // refreshed on every page load.
            model.LicenseStatus = await testDataPlugin.GetLicenseStatusAsync();
            model.StoreUrl = await this.testDataPlugin.GetStoreUrlAsync();
            model.TrialPeriodEnd = this.testDataPlugin.GetTrialPeriodEnd();

            // Override flags are only looked up for a specific store; in the all-stores scope they
            // keep their defaults and the view shows no per-store checkboxes as ticked.
            if (intStoreId > 0)
            {
                // Each check asks whether a store-specific row exists for that property and store,
                // not whether its value differs from the shared one.
                model.MerchantId_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.MerchantId, intStoreId);
                model.PublicKey_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.PublicKey, intStoreId);
                model.PrivateKey_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.PrivateKey, intStoreId);
                model.CountryAPIModeId_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.CountryAPIMode, intStoreId);
                model.TransactModeId_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.TransactMode, intStoreId);
                model.UseSandbox_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.UseSandbox, intStoreId);
                model.SkipPaymentInfo_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.SkipPaymentInfo, intStoreId);
                model.EnableOnShoppingCart_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.EnableOnShoppingCart, intStoreId);
                model.EnableOnProductDetailsPage_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.EnableOnProductDetailsPage, intStoreId);
                model.EnableOnProductBox_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.EnableOnProductBox, intStoreId);
                model.WidgetZoneShoppingCart_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.WidgetZoneShoppingCart, intStoreId);
                model.WidgetProductDetailsPage_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.WidgetProductDetailsPage, intStoreId);
                model.WidgetProductBox_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.WidgetProductBox, intStoreId);
                model.PromotionalMessageThemeId_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.PromotionalMessageTheme, intStoreId);
                model.PromotionalMessageTypeId_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.PromotionalMessageType, intStoreId);
                model.MinimumSubTotalAmount_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.MinimumSubTotalAmount, intStoreId);
                model.CreateOrderModeId_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.CreateOrderMode, intStoreId);
                model.AdditionalFee_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.AdditionalFee, intStoreId);
                model.AdditionalFeePercentage_OverrideForStore = await this.settingService.SettingExistsAsync(settings, x => x.AdditionalFeePercentage, intStoreId);
            }

            // The file is read once and then filtered three times by substring; a zone whose name
            // contains the shopping-cart-top zone name, such as that name followed by a suffix,
            // appears in the shopping cart list, and one name can match more than one list.
            var lstWidgetZones = await GetWidgetZones();
            foreach (var item in lstWidgetZones.Where(w => w.Contains(PublicWidgetZones.ShoppingCartTop)).ToList())
            {
                model.AvailableWidgetZoneShoppingCarts.Add(new SelectListItem { Text = item, Value = item });
            }

            foreach (var item in lstWidgetZones.Where(w => w.Contains(PublicWidgetZones.ProductDetailsTop)).ToList())
            {
                model.AvailableWidgetProductDetailsPages.Add(new SelectListItem { Text = item, Value = item });
            }

            foreach (var item in lstWidgetZones.Where(w => w.Contains(PublicWidgetZones.ProductBoxAddinfoAfter)).ToList())
            {
                model.AvailableWidgetProductBoxs.Add(new SelectListItem { Text = item, Value = item });
            }

            // Runs after the model is complete so the notification is queued before the view
            // renders.
            await RenderActivationForecast();

            return View(GetViewName("Configure"), model);
        }

        [HttpPost]
        [CheckPermission(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS)]
        public async Task<IActionResult> Configure(ConfigurationModel model)
        {
            // An invalid form is not saved; the page is rebuilt from the stored settings through
            // the GET action, so the posted values are not shown again.
            if (!ModelState.IsValid)
                return await Configure();

            // Load Settings
            int intStoreId = await this.storeContext.GetActiveStoreScopeConfigurationAsync();
            // Loaded for the same scope the GET used, so the override checkboxes posted back line
            // up with the values being saved.
            var settings = await this.settingService.LoadSettingAsync<SezzleHostedCheckoutSettings>(intStoreId);

            string storeUrl = this.webHelper.GetStoreLocation();
            if (intStoreId > 0)
            {
                Nop.Core.Domain.Stores.Store objStore = await this.storeService.GetStoreByIdAsync(intStoreId);
                storeUrl = objStore.Url.Trim();
            }

            settings.MerchantId = model.MerchantId;
            settings.PublicKey = model.PublicKey;
            // A blank or whitespace-only private key leaves the stored one untouched, because the
            // page never sends the current key to the browser.
            if (!string.IsNullOrWhiteSpace(model.PrivateKey))
            {
                settings.PrivateKey = model.PrivateKey;
            }
            // These casts trust the posted ids; an id with no matching enum member is still stored
            // as that number.
            settings.CountryAPIMode = (CountryAPIMode)model.CountryAPIModeId;
            settings.TransactMode = (TransactMode)model.TransactModeId;
            settings.UseSandbox = model.UseSandbox;
            settings.AdditionalFee = model.AdditionalFee;
            settings.AdditionalFeePercentage = model.AdditionalFeePercentage;
            settings.SkipPaymentInfo = model.SkipPaymentInfo;
            settings.EnableOnShoppingCart = model.EnableOnShoppingCart;
            settings.EnableOnProductDetailsPage = model.EnableOnProductDetailsPage;
            settings.EnableOnProductBox = model.EnableOnProductBox;
            settings.WidgetZoneShoppingCart = model.WidgetZoneShoppingCart;
            settings.WidgetProductDetailsPage = model.WidgetProductDetailsPage;
            settings.WidgetProductBox = model.WidgetProductBox;
            settings.PromotionalMessageTheme = (PromotionalMessageTheme)model.PromotionalMessageThemeId;
            settings.PromotionalMessageType = (PromotionalMessageType)model.PromotionalMessageTypeId;
            settings.MinimumSubTotalAmount = model.MinimumSubTotalAmount;
            settings.CreateOrderMode = (CreateOrderMode)model.CreateOrderModeId;

            settings.showDebugInfo = model.showDebugInfo;
            // Null or empty becomes an empty string and anything else is trimmed, so "  ABC  " is
            // saved as "ABC".
            settings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();

            // These two settings are saved with store id 0, so they apply to all stores whatever
            // scope is active in the admin.
            await this.settingService.SaveSettingAsync(settings, x => x.showDebugInfo, 0, false);
            await this.settingService.SaveSettingAsync(settings, x => x.SerialNumber, 0, false);

            // For each value, the library saves it for the scope store when the override box is
            // ticked or the scope is all stores, and otherwise removes the store-specific row so
            // that store falls back to the shared value. Every call passes false for cache
            // clearing so the cache is cleared once after all saves.
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MerchantId, model.MerchantId_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PublicKey, model.PublicKey_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PrivateKey, model.PrivateKey_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.CountryAPIMode, model.CountryAPIModeId_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.TransactMode, model.TransactModeId_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseSandbox, model.UseSandbox_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AdditionalFee, model.AdditionalFee_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AdditionalFeePercentage, model.AdditionalFeePercentage_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SkipPaymentInfo, model.SkipPaymentInfo_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableOnShoppingCart, model.EnableOnShoppingCart_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableOnProductDetailsPage, model.EnableOnProductDetailsPage_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.EnableOnProductBox, model.EnableOnProductBox_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.WidgetZoneShoppingCart, model.WidgetZoneShoppingCart_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.WidgetProductDetailsPage, model.WidgetProductDetailsPage_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.WidgetProductBox, model.WidgetProductBox_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PromotionalMessageTheme, model.PromotionalMessageThemeId_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PromotionalMessageType, model.PromotionalMessageTypeId_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MinimumSubTotalAmount, model.MinimumSubTotalAmount_OverrideForStore, intStoreId, false);
            await this.settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.CreateOrderMode, model.CreateOrderModeId_OverrideForStore, intStoreId, false);

            // Both caches are cleared before the re-render below, otherwise LoadSettingAsync in
            // the GET action could return the values from before this save.
            await this.settingService.ClearCacheAsync();
            await this.staticCacheManager.RemoveAsync(NopSettingsDefaults.SettingsAllAsDictionaryCacheKey);

            // Called only after the new settings are stored and the caches cleared.
            await this.testDataPlugin.RefreshRegisterAsync();

            var message = await this.localizationService.GetResourceAsync("Admin.Plugins.Saved");
            this.SuccessNotification(message);

            // Re-renders through the GET action instead of redirecting; the success notification
            // added just above is shown on that page.
            return await Configure();
        }
        #endregion

        #region Trial movement plugin

        /// <summary>
        /// Deletes the log contents through ZENDATRALogger and returns to the Configure page with
        /// no notification.
        /// </summary>
        [CheckPermission(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS)]
        public IActionResult ClearLogFile()
        {
            zendatraLogger.ClearLogFile();

            return RedirectToAction("Configure", "SezzleHostedCheckoutSettings",
                new { area = AreaNames.ADMIN });
        }

        /// <summary>
        /// Sends the whole log as a binary download named after the log file; if the file does not
        /// exist, the admin is returned to the Configure page with no message.
        /// </summary>
        [CheckPermission(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS)]
        public async Task<IActionResult> GetLogFile()
        {
            var filePath = zendatraLogger.GetLogFilePath();
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();

            if (fileProvider.FileExists(filePath))
            {
                // The file is read fully into memory before the response is built, so the download
                // size is bounded by available memory.
                var fileBytes = await System.IO.File.ReadAllBytesAsync(filePath);
                return File(fileBytes, MimeTypes.ApplicationOctetStream, System.IO.Path.GetFileName(filePath));
            }

            return RedirectToAction("Configure", "SezzleHostedCheckoutSettings",
                new { area = AreaNames.ADMIN });
        }

        /// <summary>
        /// On failure, the plugin's debug text goes to the log only when debug mode is on, and each
        /// reported error becomes its own notification; on success a single success message is
        /// shown. Both paths redirect, relying on persisted notifications to show the result.
        /// </summary>
        [CheckPermission(StandardPermission.Configuration.MANAGE_PAYMENT_METHODS)]
        public async Task<IActionResult> ExtendTrial()
        {
            if (!await this.testDataPlugin.RenewTrialPeriodAsync())
            {
                await this.Log(this.testDataPlugin.GetDebug());

                // A failed renewal with no recorded errors adds no notification, so the admin just
                // lands back on the page.
                if (this.testDataPlugin.HasErrors())
                {
                    foreach (var error in this.testDataPlugin.GetErrors())
                    {
                        this.ErrorNotification(error);
                    }
                }
            }
            else
            {
                this.SuccessNotification("Trial period have been extended for 30 days");
            }

            return RedirectToAction("Configure", "SezzleHostedCheckoutSettings",
                new { area = AreaNames.ADMIN });
        }
        #endregion

        #endregion
    }
}
