/*
 * Builds the application's main layout in code: a header with a sidebar toggle, tenant picker and
 * user area, a body that hosts the routed page, and a sidebar with logo, navigation menu and
 * footer. When parameters are set, it reads the authentication state, looks up the signed-in user
 * by email claim through melletixService, creates that user if none is found, and derives the
 * selected tenant, role and admin flag. That user is cascaded to dialogs and to the page, and the
 * page body is held back until userKnown is set. Tenant switching and sidebar toggling change
 * shared fields that the next render reads, so the menu and the tenant dropdown follow them.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MELLETIX.Server.Models.melletix;
using Microsoft.JSInterop;
using MELLETIX.Server.Models;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Shared
{
    /// <summary>
    /// Renders only through BuildRenderTree. Each Build helper uses its own block of sequence
    /// numbers (100s header, 200s body, 300s sidebar, 400s menu), so each source location keeps a
    /// fixed number for render diffing.
    /// </summary>
    public class MainLayout : LayoutComponentBase
    {
        /// <summary>
        /// Read by both RadzenBody and RadzenSidebar as their Expanded parameter, so a single flip
        /// keeps the body width and the sidebar state in step.
        /// </summary>
        private bool sidebarExpanded = true;

        /// <summary>
        /// Limits the call to NewUser to once per layout instance; if a later parameter pass still
        /// finds no user, OnParametersSetAsync returns early instead of creating the user again.
        /// </summary>
        protected bool hasBeenCalled = false;

        // pages read the signed-in user as they start: they are shown once it is known
        protected bool userKnown = false;

        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected Radzen.DialogService DialogService { get; set; }

        [Inject]
        protected Radzen.TooltipService TooltipService { get; set; }

        [Inject]
        protected Radzen.ContextMenuService ContextMenuService { get; set; }

        [Inject]
        protected Radzen.NotificationService NotificationService { get; set; }

        [Inject]
        public melletixService melletixService { get; set; }

        [Inject]
        public GlobalsService globals { get; set; }

        /// <summary>
        /// Supplied by an enclosing authentication state provider; it is awaited on every parameter
        /// set, not just once.
        /// </summary>
        [CascadingParameter]
        public Task<AuthenticationState> AuthenticationState { get; set; }
        /// <summary>
        /// Cascaded to the dialog host and to the routed page, and also passed directly to
        /// UserComponent in the header.
        /// </summary>
        public User currentUser { get; set; }
        /// <summary>
        /// Assigned the same reference as currentUser after the initial load and after each tenant
        /// switch.
        /// </summary>
        protected User currentUserCache { get; set; }

        void SidebarToggleClick()
        {
            // The Click callback is created through EventCallback.Factory with this component as
            // receiver, so after the flip the layout re-renders and both Expanded parameters pick
            // up the new value.
            sidebarExpanded = !sidebarExpanded;
        }

        // animate logo on first render
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                // A null user also takes this branch, because the null-conditional yields null and
                // null differs from the name. This mirrors the check in BuildSidebar that renders
                // the logo canvas instead of the image.
                if (this.currentUser?.selectedTenantName != "GarmeTro")
                {
                    // The module is imported only on the first render, so the animation is started
                    // once per layout instance.
                    var module = await JSRuntime.InvokeAsync<IJSObjectReference>("import", "../src/animate-logo.js");
                    await module.InvokeVoidAsync("initLogoAnim");
                }

            }
            await base.OnAfterRenderAsync(firstRender);
        }

        protected override async Task OnInitializedAsync()
        {
        }

        protected override async Task OnParametersSetAsync()
        {
            // Awaited before any check, so the role and tenant data below are based on the
            // resolved state rather than the pending task.
            var authenticationState = await AuthenticationState;
            var user = authenticationState?.User;
            // Signed-out visitors and already loaded users count as known immediately; only an
            // authenticated user whose record is not yet loaded keeps the page body hidden during
            // the lookup below.
            userKnown = this.currentUser != null || user?.Identity?.IsAuthenticated != true;
            // The lookup runs only while currentUser is null, so later parameter sets for the same
            // instance reuse the loaded record and skip the service call.
            if (user?.Identity?.IsAuthenticated == true && this.currentUser == null)
            { 
                // Built from token claims: "name" and "family_name", and the first claim typed
                // "emails", "email" or "signInNames.emailAddress". A missing claim leaves that
                // field null.
                var newUser = new Server.Models.ApplicationUser
                {
                    Name = user.Claims.Where(x => x.Type == "name").FirstOrDefault()?.Value,
                    Surname = user.Claims.Where(x => x.Type == "family_name").FirstOrDefault()?.Value,
                    Email = user.Claims.Where(x => x.Type == "emails" || x.Type == "email" || x.Type == "signInNames.emailAddress").FirstOrDefault()?.Value
                };
                // The email passes through ODataLiteral before it is placed in quotes inside the
                // filter. The expand loads accepted tenant assignments with their Tenant, group
                // assignments down to the default courses, and course completions with their
                // course.
                var usersResult = await melletixService.GetUsers(filter: "email eq \"" + melletixService.ODataLiteral(newUser.Email) + "\"", expand: "UserTenantAssignments,UserTenantAssignments($filter=user_accepted eq true;$expand=Tenant),UserGroupAssignments($expand=Group($expand=GroupDefaultAssignments($expand=Course))),CourseCompletions($expand=Course)");
                this.currentUser = usersResult.Value.FirstOrDefault();

                if (this.currentUser == null)
                {
                    // On the first miss the user is created or re-fetched by NewUser; on a later
                    // miss the method returns before userKnown is set.
                    if (!hasBeenCalled)
                    {
                        hasBeenCalled = true;
                        await NewUser(newUser);
                    }
                    else
                    {
                        return;
                    }

                }
                // The first assignment becomes the default tenant. For example, assignments for
                // tenants 7 and 9 give selectedTenantId 7, its tenant's name and userTenantIds [7,
                // 9]. If UserTenantAssignments is null, the id becomes 0, the name and ids null,
                // and the role falls back to User.
                this.currentUser.selectedTenantId = this.currentUser.UserTenantAssignments?.FirstOrDefault()?.tenant_id ?? 0;
                this.currentUser.selectedTenantName = this.currentUser.UserTenantAssignments?.FirstOrDefault()?.Tenant.name;
                this.currentUser.userTenantIds = this.currentUser.UserTenantAssignments?.Select(x => x.tenant_id ?? 0).ToArray();
                // The role is taken from the first assignment whose tenant_id matches the selected
                // tenant; with no match it defaults to UserTenantAssignment.Role.User.
                this.currentUser.selectedTenantRole = this.currentUser.UserTenantAssignments?.Where(x => x.tenant_id == this.currentUser.selectedTenantId)?.FirstOrDefault()?.tenant_role ?? UserTenantAssignment.Role.User;
                // isAdmin is true only when some assignment for the selected tenant carries the
                // Admin role; a null assignment list yields false through the ?? fallback.
                this.globals.isAdmin = this.currentUser.UserTenantAssignments?.Where(x => x.tenant_id == this.currentUser.selectedTenantId).Select(x => x.tenant_role).Contains(UserTenantAssignment.Role.Admin) ?? false;
                this.currentUserCache = this.currentUser;

            }
            // Set after the load so the page body in BuildBody is rendered with currentUser
            // already cascaded.
            userKnown = true;
        }

        protected async Task switchTenant(int tenantId)
        {

            // Called from the header dropdown's Change event with a tenant_id taken from
            // UserTenantAssignments, so a matching assignment is looked up for the name.
            currentUser.selectedTenantId = tenantId;
            currentUser.selectedTenantName = currentUser.UserTenantAssignments.Where(x => x.tenant_id == tenantId).FirstOrDefault().Tenant.name;
            // Repeats the role and admin derivation from OnParametersSetAsync for the new tenant;
            // here a null tenant_id compares as 0.
            currentUser.selectedTenantRole = currentUser.UserTenantAssignments?.Where(x => (x.tenant_id ?? 0) == currentUser.selectedTenantId)?.FirstOrDefault()?.tenant_role ?? UserTenantAssignment.Role.User;
            // The global isAdmin flag is recomputed so anything reading globals sees the role for
            // the newly selected tenant.
            this.globals.isAdmin = this.currentUser.UserTenantAssignments?.Where(x => x.tenant_id == this.currentUser.selectedTenantId).Select(x => x.tenant_role).Contains(UserTenantAssignment.Role.Admin) ?? false;
            currentUserCache = currentUser;
        }

        public async Task NewUser(Server.Models.ApplicationUser user)
        {
            // check again whether the user already exists
            var checkResult = await melletixService.GetUsers(new Radzen.Query { Filter = "email eq \"" + melletixService.ODataLiteral(user.Email) + "\"", Top = 1 });
            var existingUser = checkResult.Value.FirstOrDefault();
            // An existing record with a positive id is adopted as currentUser, and no new user is
            // created.
            if (existingUser != null && existingUser.id > 0) { currentUser = existingUser; return; }
            // created_by and modified_by are set from the user's own email, and both timestamps
            // use UTC.
            var newUser = new User
            {
                email = user.Email,
                first_name = user.Name,
                last_name = user.Surname,
                created = DateTime.UtcNow,
                modified = DateTime.UtcNow,
                created_by = user.Email,
                modified_by = user.Email
            };
            // The record returned by CreateUser becomes currentUser, and OnParametersSetAsync then
            // derives tenant fields from it.
            currentUser = await melletixService.CreateUser(newUser);

        }

        public async Task CustomMenuClick(int args)
        {
            // 1 opens the feedback dialog and 2 opens the terms dialog, both sized by
            // globals.dialogueWidth; any other value does nothing.
            switch (args)
            {
                case 1:
                    await DialogService.OpenAsync<Pages.Suggestions>("Give Feedback", null, new Radzen.DialogOptions { Width = globals.dialogueWidth });
                    break;
                case 2:
                    await DialogService.OpenAsync<Pages.Terms>("T.O.M.E. Terms of Use", null, new Radzen.DialogOptions { Width = globals.dialogueWidth });
                    break;
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Wraps only the dialog host, so components opened through DialogService receive the
            // current user as a cascading value.
            builder.OpenComponent<CascadingValue<User>>(0);
            builder.AddComponentParameter(1, "Value", currentUser);
            builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(dialogs =>
            {
                dialogs.OpenComponent<RadzenDialog>(3);
                dialogs.CloseComponent();
            }));
            builder.CloseComponent();

            // The notification, tooltip and context menu hosts are rendered once here so the
            // injected Radzen services have a place to show their output.
            builder.OpenComponent<RadzenNotification>(4);
            builder.CloseComponent();
            builder.OpenComponent<RadzenTooltip>(5);
            builder.CloseComponent();
            builder.OpenComponent<RadzenContextMenu>(6);
            builder.CloseComponent();

            builder.OpenComponent<RadzenLayout>(7);
            builder.AddComponentParameter(8, "class", "noprint");
            // Places the sidebar in a column that spans both the header row and the body row.
            builder.AddComponentParameter(9, "style", "grid-template-areas: 'rz-sidebar rz-header' 'rz-sidebar rz-body';");
            builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(layout =>
            {
                BuildHeader(layout);
                BuildBody(layout);
                // The sidebar is added after the header and body, but its position comes from the
                // grid areas above, not from this order.
                BuildSidebar(layout);
            }));
            builder.CloseComponent();
        }

        private void BuildHeader(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenHeader>(100);
            builder.AddComponentParameter(101, "ChildContent", (RenderFragment)(header =>
            {
                header.OpenComponent<RadzenRow>(102);
                header.AddComponentParameter(103, "JustifyContent", JustifyContent.Start);
                header.AddComponentParameter(104, "AlignItems", AlignItems.Center);
                header.AddComponentParameter(105, "Gap", "0");
                header.AddComponentParameter(106, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(107);
                    row.AddComponentParameter(108, "Size", 5);
                    row.AddComponentParameter(109, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenSidebarToggle>(110);
                        column.AddComponentParameter(111, "Click", EventCallback.Factory.Create<EventArgs>(this, SidebarToggleClick));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(112);
                    row.AddComponentParameter(113, "Size", 4);
                    row.AddComponentParameter(114, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<AuthorizeView>(115);
                        // This AuthorizeView has no Authorized fragment; its ChildContent,
                        // including the tenant dropdown, is shown for any authentication state.
                        column.AddComponentParameter(116, "ChildContent", (RenderFragment<AuthenticationState>)(context => tenants =>
                        {
                            tenants.OpenComponent<RadzenDropDown<int>>(117);
                            tenants.AddComponentParameter(118, "Data", currentUser?.UserTenantAssignments);
                            tenants.AddComponentParameter(119, "ValueProperty", "tenant_id");
                            tenants.AddComponentParameter(120, "TextProperty", "Tenant.name");
                            // Hidden until a user is loaded with a positive selected tenant, so a
                            // user without tenant assignments sees no dropdown.
                            tenants.AddComponentParameter(121, "Visible", currentUser != null && currentUser.selectedTenantId > 0);
                            tenants.AddComponentParameter(122, "Value", currentUser?.selectedTenantId ?? 0);
                            // The dropdown is typed RadzenDropDown<int> with ValueProperty
                            // tenant_id, so the changed value is unboxed to int and passed to
                            // switchTenant.
                            tenants.AddComponentParameter(123, "Change", EventCallback.Factory.Create<object>(this, args => switchTenant((int)args)));
                            tenants.CloseComponent();
                        }));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();

                    row.OpenComponent<RadzenColumn>(124);
                    row.AddComponentParameter(125, "Size", 3);
                    row.AddComponentParameter(126, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<RadzenStack>(127);
                        column.AddComponentParameter(128, "AlignItems", AlignItems.Center);
                        column.AddComponentParameter(129, "Orientation", Orientation.Horizontal);
                        column.AddComponentParameter(130, "JustifyContent", JustifyContent.End);
                        column.AddComponentParameter(131, "Style", "float:right;");
                        column.AddComponentParameter(132, "ChildContent", (RenderFragment)(stack =>
                        {
                            stack.OpenComponent<AuthorizeView>(133);
                            // UserComponent is rendered only for an authorized user; LoginDisplay
                            // below is rendered in both cases.
                            stack.AddComponentParameter(134, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
                            {
                                authorized.OpenComponent<UserComponent>(135);
                                authorized.AddComponentParameter(136, "currentUser", currentUser);
                                authorized.CloseComponent();
                            }));
                            stack.CloseComponent();

                            stack.OpenComponent<LoginDisplay>(137);
                            stack.CloseComponent();
                        }));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                header.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildBody(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenBody>(200);
            builder.AddComponentParameter(201, "Expanded", sidebarExpanded);
            builder.AddComponentParameter(202, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenComponent<RadzenRow>(203);
                body.AddComponentParameter(204, "class", "rz-mx-auto rz-px-4 rz-pt-2 rz-pt-md-4 rz-pt-lg-6 rz-pt-xl-12 rz-pb-2 rz-pb-lg-12");
                body.AddComponentParameter(205, "Style", "max-width: 1440px;");
                body.AddComponentParameter(206, "ChildContent", (RenderFragment)(row =>
                {
                    row.OpenComponent<RadzenColumn>(207);
                    row.AddComponentParameter(208, "Size", 12);
                    row.AddComponentParameter(209, "ChildContent", (RenderFragment)(column =>
                    {
                        column.OpenComponent<CascadingValue<User>>(210);
                        column.AddComponentParameter(211, "Value", currentUser);
                        column.AddComponentParameter(212, "ChildContent", (RenderFragment)(page =>
                        {
                            // Until userKnown is true the routed page is not rendered at all, so
                            // pages never start with a null user while the lookup is still
                            // running.
                            if (userKnown)
                            {
                                page.AddContent(213, Body);
                            }
                        }));
                        column.CloseComponent();
                    }));
                    row.CloseComponent();
                }));
                body.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildSidebar(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenSidebar>(300);
            builder.AddComponentParameter(301, "Expanded", sidebarExpanded);
            builder.AddComponentParameter(302, "style", "z-index: 2");
            builder.AddComponentParameter(303, "ChildContent", (RenderFragment)(sidebar =>
            {
                // Tenant-specific branding: this tenant name shows a full-width image, and every
                // other case, including a null user, shows the canvas and text logo.
                if (currentUser?.selectedTenantName == "GarmeTro")
                {
                    sidebar.AddMarkupContent(304, "<img alt src=\"images/garmetro.png\" style=\"width: 100%; height: auto; \">");
                }
                else
                {
                    sidebar.OpenComponent<RadzenStack>(305);
                    sidebar.AddComponentParameter(306, "AlignItems", AlignItems.Center);
                    sidebar.AddComponentParameter(307, "class", "rz-py-4 rz-py-lg-6");
                    sidebar.AddComponentParameter(308, "Style", "padding: var(--rz-panel-menu-item-padding); border-bottom: var(--rz-panel-menu-item-border);");
                    sidebar.AddComponentParameter(309, "ChildContent", (RenderFragment)(logo =>
                    {
                        // The fixed canvas size of 48 by 48 and its id are what the module
                        // imported in OnAfterRenderAsync would draw on.
                        logo.AddMarkupContent(310, "<canvas id=\"galvedex-logo-canvas\" width=\"48\" height=\"48\" style=\"cursor:pointer;\"></canvas>");
                        logo.OpenComponent<RadzenText>(311);
                        logo.AddComponentParameter(312, "Text", "TOME");
                        logo.AddComponentParameter(313, "TextStyle", TextStyle.DisplayH5);
                        logo.AddComponentParameter(314, "class", "rz-mb-0 logo-font");
                        logo.CloseComponent();
                    }));
                    sidebar.CloseComponent();
                }

                sidebar.OpenComponent<RadzenPanelMenu>(315);
                // BuildMenu is passed as a RenderFragment, so menu visibility is recomputed from
                // currentUser whenever the sidebar re-renders.
                sidebar.AddComponentParameter(316, "ChildContent", (RenderFragment)(BuildMenu));
                sidebar.CloseComponent();

                sidebar.OpenComponent<RadzenStack>(317);
                sidebar.AddComponentParameter(318, "AlignItems", AlignItems.Center);
                sidebar.AddComponentParameter(319, "Gap", "0");
                sidebar.AddComponentParameter(320, "class", "rz-py-4 rz-py-lg-6");
                sidebar.AddComponentParameter(321, "Style", "padding: var(--rz-panel-menu-item-padding);");
                sidebar.AddComponentParameter(322, "ChildContent", (RenderFragment)(footer =>
                {
                    // A null class makes AddFooterText leave out the class parameter.
                    AddFooterText(footer, 323, "v1.1.1", null);
                    AddFooterText(footer, 324, "Powered by Galvedex TOME", "rz-mb-0");
                    AddFooterText(footer, 325, "Copyright Galvedex Technology Services Ⓒ 2025", "rz-mb-0");
                }));
                sidebar.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void BuildMenu(RenderTreeBuilder menu)
        {
            // A user with no tenant (selectedTenantId 0) sees only Home, Feedback and Privacy
            // Policy, because Courses and Admin depend on hasTenant.
            bool hasTenant = currentUser != null && currentUser.selectedTenantId > 0;
            // The role comparisons use the role derived for the selected tenant, so switchTenant
            // changes which items appear. For example, an Instructor in tenant 7 sees Admin with
            // only Reports, and an Admin also sees User Management and Course Management.
            bool isTenantAdmin = currentUser?.selectedTenantRole == UserTenantAssignment.Role.Admin;
            bool isInstructor = currentUser?.selectedTenantRole == UserTenantAssignment.Role.Instructor;

            menu.OpenComponent<RadzenPanelMenuItem>(400);
            menu.AddComponentParameter(401, "Text", "Home");
            menu.AddComponentParameter(402, "Path", "");
            menu.AddComponentParameter(403, "Icon", "home");
            menu.AddComponentParameter(404, "IconColor", "#ec7d25");
            menu.CloseComponent();

            menu.OpenComponent<RadzenPanelMenuItem>(405);
            menu.AddComponentParameter(406, "Text", "Courses");
            menu.AddComponentParameter(407, "Icon", "school");
            menu.AddComponentParameter(408, "IconColor", "#ec7d25");
            menu.AddComponentParameter(409, "Path", "courses");
            menu.AddComponentParameter(410, "Visible", hasTenant);
            menu.CloseComponent();

            menu.OpenComponent<RadzenPanelMenuItem>(411);
            menu.AddComponentParameter(412, "Text", "Admin");
            menu.AddComponentParameter(413, "Visible", hasTenant && (isTenantAdmin || isInstructor));
            menu.AddComponentParameter(414, "Icon", "stars");
            menu.AddComponentParameter(415, "IconColor", "#ec7d25");
            menu.AddComponentParameter(416, "ChildContent", (RenderFragment)(admin =>
            {
                AddMenuItem(admin, 417, "Reports", "reports");

                admin.OpenComponent<RadzenPanelMenuItem>(418);
                admin.AddComponentParameter(419, "Text", "User Management");
                admin.AddComponentParameter(420, "Visible", isTenantAdmin);
                admin.AddComponentParameter(421, "ChildContent", (RenderFragment)(users =>
                {
                    AddMenuItem(users, 422, "Users", "users");
                    AddMenuItem(users, 423, "Groups", "groups");
                }));
                admin.CloseComponent();

                admin.OpenComponent<RadzenPanelMenuItem>(424);
                admin.AddComponentParameter(425, "Text", "Course Management");
                admin.AddComponentParameter(426, "Visible", isTenantAdmin);
                admin.AddComponentParameter(427, "ChildContent", (RenderFragment)(courses =>
                {
                    AddMenuItem(courses, 428, "Courses", "courses");
                    AddMenuItem(courses, 429, "Course Assignments", "course-assignments");
                    AddMenuItem(courses, 430, "Categories", "categories");
                    AddMenuItem(courses, 431, "Delivery Methods", "instruction-types");
                    AddMenuItem(courses, 432, "Providers", "providers");
                    AddMenuItem(courses, 433, "Statuses", "statuses");
                }));
                admin.CloseComponent();
            }));
            menu.CloseComponent();

            menu.OpenComponent<RadzenPanelMenuItem>(434);
            menu.AddComponentParameter(435, "Text", "Feedback");
            // The lambda discards the menu event args and passes a fixed selector to
            // CustomMenuClick.
            menu.AddComponentParameter(436, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, args => CustomMenuClick(1)));
            menu.AddComponentParameter(437, "Icon", "chat");
            menu.AddComponentParameter(438, "IconColor", "#ec7d25");
            menu.CloseComponent();

            menu.OpenComponent<RadzenPanelMenuItem>(439);
            menu.AddComponentParameter(440, "Text", "Privacy Policy");
            menu.AddComponentParameter(441, "Click", EventCallback.Factory.Create<MenuItemEventArgs>(this, args => CustomMenuClick(2)));
            menu.AddComponentParameter(442, "Icon", "gavel");
            menu.AddComponentParameter(443, "IconColor", "#ec7d25");
            menu.CloseComponent();
        }

        private static void AddMenuItem(RenderTreeBuilder builder, int sequence, string text, string path)
        {
            // Each region gives the item its own sequence space, so the inner numbers 0 to 2 can
            // repeat across calls while the caller's sequence argument stays unique.
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenPanelMenuItem>(0);
            builder.AddComponentParameter(1, "Text", text);
            builder.AddComponentParameter(2, "Path", path);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        private static void AddFooterText(RenderTreeBuilder builder, int sequence, string text, string cssClass)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<RadzenText>(0);
            builder.AddComponentParameter(1, "Text", text);
            builder.AddComponentParameter(2, "TextStyle", TextStyle.Caption);
            // The class frame is skipped when cssClass is null; the fixed sequence numbers inside
            // the region keep the remaining frames aligned between renders.
            if (cssClass != null)
            {
                builder.AddComponentParameter(3, "class", cssClass);
            }
            builder.AddComponentParameter(4, "style", "color: var(--rz-text-disabled-color);");
            builder.AddComponentParameter(5, "TagName", TagName.P);
            builder.AddComponentParameter(6, "TextAlign", TextAlign.Center);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
