/*
 * Page at /accept, open only to authorized users, where the cascaded current user enters an invite
 * code. While dataLoaded is false it renders grey skeleton rows. Once OnParametersSetAsync sees a
 * non-null currentUser, it flips dataLoaded to true and the render tree switches to a text box
 * bound two-way to inviteCode and a Validate Code button. The button calls EnterCodeClick, which
 * asks melletixService for the invite codes that match both the typed code and the user's id,
 * expanding the related Tenant.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Radzen;
using Radzen.Blazor;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace MELLETIX.Client.Pages
{
	[Route("/accept")]
    [Authorize]
	public class AcceptInvite : ComponentBase
    {
        

        /// <summary>
        /// Supplied by an ancestor's cascading value; it may be null on early renders, which is why
        /// the loading state depends on it.
        /// </summary>
        [CascadingParameter]
        public MELLETIX.Server.Models.melletix.User currentUser {get;set;}
        #region Injects
        [Inject]
        protected IJSRuntime JSRuntime { get; set; }
        [Inject]
        protected NavigationManager NavigationManager { get; set; }
        [Inject]
        protected DialogService DialogService { get; set; }
        [Inject]
        protected TooltipService TooltipService { get; set; }
        [Inject]
        protected ContextMenuService ContextMenuService {get;set;}
        [Inject]
        protected NotificationService NotificationService{    get; set;}
        [Inject]
        public melletixService melletixService{get; set;}

        [Inject]
        protected GlobalsService globals { get; set; }
        #endregion

        #region Declarations

        /// <summary>
        /// Chooses between skeleton placeholders and the code entry form in BuildRenderTree; it
        /// starts false, so the first render shows skeletons.
        /// </summary>
        protected  bool dataLoaded { get; set; } = false;
        protected int count = 0;
        /// <summary>
        /// Holds the text box value; it stays null until the user types and is set by the
        /// ValueChanged callback in BuildRenderTree.
        /// </summary>
        protected string inviteCode { get; set; }
        /// <summary>
        /// Runs each time parameters, including the cascaded currentUser, are set. dataLoaded only
        /// becomes true here once a user is present; a null user leaves it at its current value, so
        /// the page keeps showing skeletons until the user arrives.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if(currentUser != null){
                dataLoaded = false;
                dataLoaded = true;
            }

		}
        protected string search = "";
        #endregion
        #region ClickEvents

        protected async Task EnterCodeClick(MouseEventArgs args){
            // Builds an OData filter by putting the code in single quotes and doubling any quote
            // inside it, so a code like ab'c becomes 'ab''c' and does not end the literal early. A
            // null inviteCode gives an empty literal, invite_code eq ''. currentUser.id is read
            // without a check; the button that raises this handler is only rendered once
            // dataLoaded is true, which happens only after a non-null currentUser.
            var inviteCheck = await this.melletixService.GetInviteCodes(filter: $@"invite_code eq '{inviteCode?.Replace("'", "''")}' and user_id eq {currentUser.id}", expand: "Tenant");

        }
        #endregion

        /// <summary>
        /// Builds the markup by hand. Each sequence number is a fixed literal unique within this
        /// method, so the renderer can match frames between renders; keep them fixed when editing
        /// rather than computing them.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, "Accept Invite");
            }));
            builder.CloseComponent();

            builder.OpenComponent<RadzenStack>(3);
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(stack =>
            {
                // Loading branch: one row of three skeleton columns sized 8, 2 and 2 (twelve in
                // total) and a 500px-tall, full-width skeleton block.
                if (!dataLoaded)
                {
                    stack.OpenComponent<RadzenRow>(5);
                    stack.AddComponentParameter(6, "Style", "height:60px; ");
                    stack.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(8);
                        row.AddComponentParameter(9, "Size", 8);
                        row.AddAttribute(10, "ChildContent", (RenderFragment)(column =>
                        {
                            column.AddMarkupContent(11, "<div class=\"skeleton\"></div>");
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(12);
                        row.AddComponentParameter(13, "Size", 2);
                        row.AddAttribute(14, "ChildContent", (RenderFragment)(column =>
                        {
                            column.AddMarkupContent(15, "<div class=\"skeleton\"></div>");
                        }));
                        row.CloseComponent();

                        row.OpenComponent<RadzenColumn>(16);
                        row.AddComponentParameter(17, "Size", 2);
                        row.AddAttribute(18, "ChildContent", (RenderFragment)(column =>
                        {
                            column.AddMarkupContent(19, "<div class=\"skeleton\"></div>");
                        }));
                        row.CloseComponent();
                    }));
                    stack.CloseComponent();

                    stack.OpenComponent<RadzenRow>(20);
                    stack.AddComponentParameter(21, "Style", "height:500px;");
                    stack.AddAttribute(22, "ChildContent", (RenderFragment)(row =>
                    {
                        row.OpenComponent<RadzenColumn>(23);
                        row.AddComponentParameter(24, "Style", "height:100%");
                        row.AddComponentParameter(25, "Size", 12);
                        row.AddAttribute(26, "ChildContent", (RenderFragment)(column =>
                        {
                            column.AddMarkupContent(27, "<div class=\"skeleton\"></div>");
                        }));
                        row.CloseComponent();
                    }));
                    stack.CloseComponent();
                    // Ends the stack's content lambda so the form below is not emitted while
                    // loading.
                    return;
                }

                stack.OpenComponent<RadzenRow>(28);
                stack.AddComponentParameter(29, "Style", "margin-bottom:1rem;");
                stack.AddAttribute(30, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(31);
                    row.AddComponentParameter(32, "Size", 10);
                    row.AddAttribute(33, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenTextBox>(34);
                        column.AddComponentParameter(35, "Style", "width:100%");
                        // Value, ValueChanged and ValueExpression together give the same two-way
                        // binding that @bind-Value would: typed text is written back into
                        // inviteCode, and the expression identifies the bound field.
                        column.AddComponentParameter(36, "Value", inviteCode);
                        column.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => { inviteCode = value; }));
                        column.AddComponentParameter(38, "ValueExpression", (Expression<Func<string>>)(() => inviteCode));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(39);
                    row.AddComponentParameter(40, "Size", 2);
                    row.AddAttribute(41, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenButton>(42);
                        column.AddComponentParameter(43, "Text", "Validate Code");
                        // Wraps the async handler in an EventCallback tied to this component, so
                        // the page re-renders after the handler's task completes.
                        column.AddComponentParameter(44, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, EnterCodeClick));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                stack.CloseComponent();

                stack.OpenComponent<RadzenRow>(45);
                stack.AddAttribute(46, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(47);
                    row.CloseComponent();
                }));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
