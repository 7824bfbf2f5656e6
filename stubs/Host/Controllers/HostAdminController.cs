// Example host: the admin pages each job starts from (plugin install/uninstall and configure link, store scope,
// system warnings, order page with capture, refund and void).
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Payments;
using Nop.Services.Events;
using Nop.Services.Payments;
using Nop.Web.Areas.Admin.Models.Common;

namespace ExampleHost.Controllers;

[Area("Admin")]
public class HostAdminController(DataStore data, PluginHost plugin, OrderServices orders, IServiceProvider services) : Controller
{
    private IPaymentMethod CreatePlugin() => plugin.Create(services);

    [HttpGet("Admin")]
    public IActionResult Index()
    {
        ViewBag.Installed = data.InstalledPlugins.Contains(plugin.Descriptor.SystemName);
        ViewBag.ConfigurationUrl = CreatePlugin().GetConfigurationPageUrl();
        return View("~/Views/Admin/Index.cshtml", plugin.Descriptor);
    }

    [HttpPost("Admin/Plugins/Install")]
    public async Task<IActionResult> Install()
    {
        if (!data.InstalledPlugins.Contains(plugin.Descriptor.SystemName))
        {
            await CreatePlugin().InstallAsync();
            data.InstalledPlugins.Add(plugin.Descriptor.SystemName);
        }
        return Redirect("/Admin");
    }

    [HttpPost("Admin/Plugins/Uninstall")]
    public async Task<IActionResult> Uninstall()
    {
        if (data.InstalledPlugins.Remove(plugin.Descriptor.SystemName))
            await CreatePlugin().UninstallAsync();
        return Redirect("/Admin");
    }

    [HttpGet("Admin/StoreScope/{storeId:int}")]
    public IActionResult StoreScope(int storeId, string returnUrl)
    {
        HttpContext.Session.SetInt32(HostServices.StoreScopeKey, storeId);
        return LocalRedirect(returnUrl ?? "/Admin");
    }

    [HttpGet("Admin/SystemWarnings")]
    public async Task<IActionResult> SystemWarnings()
    {
        var warningCreated = new SystemWarningCreatedEvent();
        foreach (var consumer in services.GetServices<IConsumer<SystemWarningCreatedEvent>>())
            await consumer.HandleEventAsync(warningCreated);
        return View("~/Views/Admin/Warnings.cshtml", warningCreated.SystemWarnings);
    }

    [HttpGet("Admin/Order/{id:int}")]
    public async Task<IActionResult> Order(int id, string errors = null)
    {
        ViewBag.Errors = errors;
        ViewBag.Notes = data.OrderNotes.Where(n => n.OrderId == id).ToList();
        return View("~/Views/Admin/Order.cshtml", await orders.GetOrderByIdAsync(id));
    }

    [HttpPost("Admin/Order/{id:int}/{operation}")]
    public async Task<IActionResult> OrderOperation(int id, string operation, decimal? amount)
    {
        var order = await orders.GetOrderByIdAsync(id);
        var method = await orders.LoadPluginBySystemNameAsync(order.PaymentMethodSystemName);
        if (method == null)
            return NotFound();
        IList<string> errors;
        switch (operation)
        {
            case "capture":
                // Each operation calls the payment method directly. nopCommerce's order processing
                // service first checks that the order allows it (CanCapture, CanRefund, CanVoid
                // and so on) and adds an order note.
                var captured = await method.CaptureAsync(new CapturePaymentRequest { Order = order });
                if ((errors = captured.Errors).Count == 0)
                    (order.CaptureTransactionId, order.PaymentStatus) = (captured.CaptureTransactionId, captured.NewPaymentStatus);
                break;
            case "refund":
                // With no amount given, the remainder after earlier refunds is refunded as a full
                // refund. In nopCommerce a full refund is only allowed while nothing has been
                // refunded yet.
                var toRefund = amount ?? order.OrderTotal - order.RefundedAmount;
                var refunded = await method.RefundAsync(new RefundPaymentRequest { Order = order, AmountToRefund = toRefund, IsPartialRefund = amount.HasValue });
                if ((errors = refunded.Errors).Count == 0)
                    (order.RefundedAmount, order.PaymentStatus) = (order.RefundedAmount + toRefund, refunded.NewPaymentStatus);
                break;
            case "void":
                var voided = await method.VoidAsync(new VoidPaymentRequest { Order = order });
                if ((errors = voided.Errors).Count == 0)
                    order.PaymentStatus = voided.NewPaymentStatus;
                break;
            case "cancelrecurring":
                errors = (await method.CancelRecurringPaymentAsync(new CancelRecurringPaymentRequest { Order = order })).Errors;
                break;
            default:
                return NotFound();
        }
        return RedirectToAction(nameof(Order), new { id, errors = errors.Count == 0 ? null : string.Join(" ", errors) });
    }
}
