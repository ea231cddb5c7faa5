/*
 * Home page component at "/" for signed-in users. Each time parameters are set and a user has been
 * cascaded in, it loads that user's course assignments, completions and group default assignments,
 * then builds four lazy LINQ lists: latest passes, courses due, upcoming renewals and
 * certificates. The render tree is built by hand. It shows a skeleton while loading, four cards of
 * grids when the user has a tenant, or an invitation to join one otherwise. Grid right-clicks,
 * context menus and split buttons all go to ContextMenuItemSelect with a string code. The renewal
 * window select bar refetches completions through RefreshRenewals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Http;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using MELLETIX.Server;
using MELLETIX.Client;
using System.Linq.Expressions;
using System.Text.Json;
using Radzen;
using Radzen.Blazor;
using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client.Pages
{
    /// <summary>
    /// Only authenticated users can reach this route. The page also depends on the cascaded
    /// currentUser to load anything.
    /// </summary>
    [Authorize]
    [Route("/")]
    public class Index : ComponentBase
    {
        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        [Inject]
        protected NavigationManager NavigationManager { get; set; }

        [Inject]
        protected DialogService DialogService { get; set; }

        [Inject]
        protected TooltipService TooltipService { get; set; }

        [Inject]
        protected ContextMenuService ContextMenuService { get; set; }

        [Inject]
        protected NotificationService NotificationService { get; set; }

        [Inject]
        protected HttpClient HttpClient { get; set; }
        [Inject]
        protected melletixService melletixService { get; set; }
        [Inject]
        public GlobalsService globals { get; set; }
        /// <summary>
        /// Starts true so the first render shows the skeleton. It only becomes false after a load
        /// for a non-null currentUser, so it stays true while no user has been cascaded in.
        /// </summary>
        protected bool loading = true;
        /// <summary>
        /// Renewal look-ahead window in days. The select bar offers 7, 14, 30 and 60, and the
        /// renewal filter uses it as a cutoff of UtcNow plus this value plus one day.
        /// </summary>
        protected int selectedRenewal = 7;

        /// <summary>
        /// These four fields hold deferred LINQ queries, not materialised lists. Each Count() in a
        /// card title and each grid enumeration re-runs them, reading fields such as
        /// courses_complete and selectedRenewal, and DateTime.UtcNow, at that moment.
        /// </summary>
        protected IEnumerable<CourseCompletion> courses_complete;
        protected IEnumerable<Course> courses_due;
        protected IEnumerable<CourseCompletion> courses_renewals;
        protected IEnumerable<CourseCompletion> courses_certificates;

        [Inject]
        public ILogger<Index> Logger { get; set; }

        /// <summary>
        /// Supplied by an enclosing cascading value. Its id drives every fetch, and
        /// selectedTenantId &gt; 0 decides which page body is shown.
        /// </summary>
        [CascadingParameter]
        public User currentUser { get; set; }

        /// <summary>
        /// Holds the user entity from the most recent fetch. RefreshRenewals replaces it with a
        /// user that only has CourseCompletions expanded.
        /// </summary>
        public User userData { get; set; }

        /// <summary>
        /// Runs on every parameter update, including a change of the cascaded user, and reloads
        /// everything each time.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            if (currentUser != null)
            {
                loading = true;
                // The Top and Skip values are passed in but LoadUserData reads nothing from args.
                await LoadUserData(new LoadDataArgs
                {
                    Top = 10,
                    Skip = 0
                });
                loading = false;
            }
        }
        protected async Task LoadUserData(LoadDataArgs args)
        {
            // The nested expands bring each assignment's Course and each completion's Course and
            // FileLink. The grids read item.Course.name and item.FileLink.filename_display from
            // these, so dropping an expand leaves those navigations unset.
            var user = await melletixService.GetUserById(expand: "UserGroupAssignments,CourseAssignments($expand=Course),CourseCompletions($expand=Course,FileLink)", id: currentUser.id);
            // Builds a filter such as "id in (3, 7)" from the user's group ids, and expands each
            // group's default assignments with their Course.
            var groupsResult = await melletixService.GetGroups(string.Format("id in ({0})", string.Join(", ", user.UserGroupAssignments.Select(x => x.group_id))), expand: "GroupDefaultAssignments($expand=Course)");
            // Keeps one passed completion per course, the one with the latest date_completed. Two
            // passes of course 4 yield only the later one. In a descending sort a null
            // date_completed ranks below any date, so it is chosen only when every pass of that
            // course lacks a date.
            courses_complete = user.CourseCompletions.Where(x => x.passed).GroupBy(x => x.course_id).Select(x => x.OrderByDescending(y => y.date_completed).First());
            // Due courses start as directly assigned courses whose id has no passed completion.
            courses_due = user.CourseAssignments.Select(x => x.Course).Where(x => !courses_complete.Select(y => y.course_id).Contains(x.id));
            if(groupsResult?.Value != null)
            {
                // Adds courses from the groups' default assignments that are not yet passed. Union
                // compares Course objects by their own equality, so the same course reached
                // through two paths may still appear twice here.
                courses_due = courses_due.Union(groupsResult.Value.SelectMany(x => x.GroupDefaultAssignments.Where(a => !courses_complete.Select(y => y.course_id).Contains(a.course_id)).Select(y => y.Course)));
            }
            // Collapses duplicates by course id, keeping the first occurrence, so a direct
            // assignment is kept ahead of a group one for the same course.
            courses_due = courses_due.DistinctBy(x => x.id);
            // Certificates are the latest passes that carry any file link id.
            courses_certificates = courses_complete.Where(x => x.file_link_id != null);
            // Only courses with a positive renewal_period_months can need renewal. Null or zero
            // means the course never expires.
            var renewableCompletions = courses_complete.Where(x => x.Course.renewal_period_months != null && x.Course.renewal_period_months > 0);
            // The deadline is date_completed plus the course's months. It is included when it
            // falls on or before now plus window plus one day. Example: window 7, completed 12
            // months ago, period 12 months: the deadline is about today, which is before now plus
            // 8 days, so it is included. Past deadlines are included as well. A null
            // date_completed becomes DateTime.MinValue, so its deadline is always included.
            courses_renewals = renewableCompletions.Where(x => x.date_completed.GetValueOrDefault().AddMonths(x.Course.renewal_period_months.GetValueOrDefault()) <= DateTime.UtcNow.AddDays(selectedRenewal + 1));

            userData = user;
        }
        /// <summary>
        /// Called from the select bar's Change callback. It relies on selectedRenewal already
        /// holding the new window when its query is enumerated.
        /// </summary>
        protected async Task RefreshRenewals()
        {
            // Fetches only completions with their Course. It recomputes only the renewals, so the
            // due, passed and certificate lists from LoadUserData stay as they were.
            var user = await melletixService.GetUserById(expand: "CourseCompletions($expand=Course)", id: currentUser.id);
            // Repeats LoadUserData's latest-pass-per-course and renewable-period selection on the
            // fresh data.
            var renewableCompletions = user.CourseCompletions.Where(x => x.passed).GroupBy(x => x.course_id).Select(x => x.OrderByDescending(y => y.date_completed).First())
                .Where(x => x.Course.renewal_period_months != null && x.Course.renewal_period_months > 0);
            courses_renewals = renewableCompletions.Where(x => x.date_completed.GetValueOrDefault().AddMonths(x.Course.renewal_period_months.GetValueOrDefault()) <= DateTime.UtcNow.AddDays(selectedRenewal + 1));

            userData = user;
        }
        /// <summary>
        /// Button handler for users without a tenant. It navigates to the join-tenant page without
        /// awaiting anything.
        /// </summary>
        protected async Task NewTenant(MouseEventArgs args)
        {
            NavigationManager.NavigateTo($"join-tenant");
        }
        /// <summary>
        /// Central action dispatcher. "0" opens the course landing page and needs Course. "1" opens
        /// the read-only attempt dialog and "2" the certificate dialog, and both need
        /// CourseCompletion. Any other value, including null, opens the certificate only when the
        /// completion has a file link.
        /// </summary>
        protected async Task ContextMenuItemSelect(string value, Course Course = null, CourseCompletion CourseCompletion = null) {

            switch (value)
            {
                case "0":
                    // A null Course here throws, so every caller sending "0" passes a course.
                    NavigationManager.NavigateTo($"CourseLanding/{Course.id}");
                    break;
                case "1":
                    // The dictionary keys name the dialog component's parameters. readMode true is
                    // passed so the attempt is opened for viewing, and the width comes from the
                    // shared globals.
                    await DialogService.OpenAsync<AddEditCourseAttempt>("Course Attempt", new Dictionary<string, object>() { { "coursecompletionid", CourseCompletion.id }, { "readMode", true } }, new DialogOptions() { Width = globals.dialogueWidth });
                    break;
                case "2":
                    await DialogService.OpenAsync<Certificate>("Certificate", new Dictionary<string, object>() { { "coursecompletionid", CourseCompletion.id } }, new DialogOptions() { Width = "80%", Height = "90%" });
                    break;
                default:
                    // Reached by the certificate card's main split-button click, whose null item
                    // value falls through to this branch.
                    if(CourseCompletion?.file_link_id != null)
                        await DialogService.OpenAsync<Certificate>("Certificate", new Dictionary<string, object>() { { "coursecompletionid", CourseCompletion.id } }, new DialogOptions() { Width = "80%", Height = "90%" });
                break;
            }
        }
        /// <summary>
        /// Right-click menu for course rows, used by both the due grid and the renewals grid, which
        /// passes the completion's Course.
        /// </summary>
        protected async Task ShowCourseContextMenu(MouseEventArgs args, Course Course)
        {
            ContextMenuService.Open(args,
                new List<ContextMenuItem>()
                {
                        new ContextMenuItem(){ Text = "Attempt Course", Value = "0", Icon = "edit" },
                }, async x => { await ContextMenuItemSelect(x.Value as string, Course); });
        }
        /// <summary>
        /// Right-click menu for passed-course rows. The attempt entry is always present.
        /// </summary>
        protected async Task ShowCourseCompletionContextMenu(MouseEventArgs args, CourseCompletion CourseCompletion)
        {
            List<ContextMenuItem> menuItems = new List<ContextMenuItem>()
            {
                    new ContextMenuItem(){ Text = "View Attempt", Value = "1", Icon = "quiz" },
            };
            // Only a link id above zero adds the certificate entry. A link id of 0 is still listed
            // in courses_certificates, which only checks for null.
            if(CourseCompletion.file_link_id > 0)
            {
                menuItems.Add(new ContextMenuItem() { Text = "View Certificate", Value = "2", Icon = "find_in_page" });
            }
            ContextMenuService.Open(args,
                menuItems, async x => { await ContextMenuItemSelect(x.Value as string, null, CourseCompletion); });
        }
        /// <summary>
        /// Certificate rows always have a link, so both entries are shown unconditionally.
        /// </summary>
        protected async Task ShowCertificateContextMenu(MouseEventArgs args, CourseCompletion CourseCompletion)
        {
            ContextMenuService.Open(args,
                new List<ContextMenuItem>()
                {
                        new ContextMenuItem(){ Text = "View Attempt", Value = "1", Icon = "quiz" },
                        new ContextMenuItem() { Text = "View Certificate", Value = "2", Icon = "find_in_page" },
                }, async x => { await ContextMenuItemSelect(x.Value as string, null, CourseCompletion); });
        }

        /// <summary>
        /// Hand-written render tree. Sequence numbers must stay constant for each call site so the
        /// renderer can diff frames. Each RenderFragment lambda gets its own builder, so numbering
        /// restarts inside it.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Index")));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\r\n");
            builder.OpenComponent<RadzenRow>(4);
            builder.AddComponentParameter(5, "Gap", "5");
            builder.AddComponentParameter(6, "RowGap", "5");
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<RadzenColumn>(8);
                row.AddComponentParameter(9, "Size", 12);
                row.AddAttribute(10, "ChildContent", (RenderFragment)BuildPageContent);
                row.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Chooses one of three bodies: the skeleton while loading, the cards when a tenant is
        /// selected, or the join prompt otherwise.
        /// </summary>
        private void BuildPageContent(RenderTreeBuilder content)
        {
            if (loading)
            {
                BuildLoadingSkeleton(content);
                return;
            }

            content.OpenComponent<RadzenText>(40);
            // With a null currentUser this renders "Welcome, !".
            content.AddComponentParameter(41, "Text", "Welcome, " + currentUser?.first_name + "!");
            content.AddComponentParameter(42, "TextStyle", TextStyle.DisplayH2);
            content.AddComponentParameter(43, "TagName", TagName.Auto);
            content.AddComponentParameter(44, "class", "mt-4");
            content.AddComponentParameter(45, "Style", "font-size: 20px; line-height: 24px");
            content.CloseComponent();

            // Cards appear only for a user whose selectedTenantId is positive. Otherwise the
            // call-to-action below is rendered.
            if (currentUser != null && currentUser.selectedTenantId > 0)
            {
                content.OpenComponent<RadzenRow>(46);
                content.AddComponentParameter(47, "Style", "width:100%;");
                content.AddAttribute(48, "ChildContent", (RenderFragment)(row =>
                {
                    // AddCardColumn uses sequences 49 to 53. The gap up to 96 is harmless because
                    // sequences only need to increase and stay fixed.
                    AddCardColumn(row, 49, BuildCoursesDueCard);
                    row.AddMarkupContent(96, "\r\n                    ");
                    AddCardColumn(row, 97, BuildRenewalsCard);
                }));
                content.CloseComponent();
                content.AddMarkupContent(176, "\r\n                ");
                content.OpenComponent<RadzenRow>(177);
                content.AddComponentParameter(178, "Style", "width:100%;");
                content.AddAttribute(179, "ChildContent", (RenderFragment)(row =>
                {
                    // The second row holds certificates and passed courses, laid out the same way
                    // as the first.
                    AddCardColumn(row, 180, BuildCertificatesCard);
                    row.AddMarkupContent(231, "\r\n                    ");
                    AddCardColumn(row, 232, BuildPassedCoursesCard);
                }));
                content.CloseComponent();
                return;
            }

            content.OpenComponent<RadzenText>(280);
            content.AddComponentParameter(281, "Text", "Get started by joining an existing TOME Tenant or creating a new one for yourself or your organization!");
            content.CloseComponent();
            content.AddMarkupContent(282, "\r\n                ");
            content.OpenComponent<RadzenButton>(283);
            content.AddComponentParameter(284, "Text", "Lets Go!");
            content.AddComponentParameter(285, "Icon", "start");
            // Passing this as the receiver makes the component re-render after NewTenant runs.
            content.AddComponentParameter(286, "Click", EventCallback.Factory.Create<MouseEventArgs>(this, NewTenant));
            content.CloseComponent();
        }

        /// <summary>
        /// Placeholder layout: a 60px row split 8/2/2, then one 500px full-width block. It uses no
        /// instance state, so it is static.
        /// </summary>
        private static void BuildLoadingSkeleton(RenderTreeBuilder builder)
        {
            builder.OpenComponent<RadzenStack>(11);
            builder.AddComponentParameter(12, "Orientation", Orientation.Vertical);
            builder.AddAttribute(13, "ChildContent", (RenderFragment)(stack =>
            {
                stack.OpenComponent<RadzenRow>(14);
                stack.AddComponentParameter(15, "Style", "height:60px; ");
                stack.AddAttribute(16, "ChildContent", (RenderFragment)(row =>
                {
                    AddSkeletonColumn(row, 17, 8, null);
                    row.AddMarkupContent(21, "\r\n                    ");
                    AddSkeletonColumn(row, 22, 2, null);
                    row.AddMarkupContent(26, "\r\n                    ");
                    AddSkeletonColumn(row, 27, 2, null);
                }));
                stack.CloseComponent();
                stack.AddMarkupContent(31, "\r\n                ");
                stack.OpenComponent<RadzenRow>(32);
                stack.AddComponentParameter(33, "Style", "height:500px;");
                stack.AddAttribute(34, "ChildContent", (RenderFragment)(row => AddSkeletonColumn(row, 35, 12, "height:100%")));
                stack.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequence through sequence+3. Skipping sequence+1 when style is null keeps the other
        /// numbers fixed. Example: 17 emits 17, 19, 20, and the caller's next item starts at 21.
        /// </summary>
        private static void AddSkeletonColumn(RenderTreeBuilder builder, int sequence, int size, string style)
        {
            builder.OpenComponent<RadzenColumn>(sequence);
            if (style != null)
            {
                builder.AddComponentParameter(sequence + 1, "Style", style);
            }
            builder.AddComponentParameter(sequence + 2, "Size", size);
            // The skeleton look comes from a "skeleton" CSS class defined outside this component.
            builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(column => column.AddMarkupContent(0, "<div class=\"skeleton\"></div>")));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps a card in a column that is full width on extra-small screens and half width from
        /// medium up. It uses sequence through sequence+4.
        /// </summary>
        private static void AddCardColumn(RenderTreeBuilder builder, int sequence, RenderFragment cardContent)
        {
            builder.OpenComponent<RadzenColumn>(sequence);
            builder.AddComponentParameter(sequence + 1, "style", "padding:0.5rem;");
            builder.AddComponentParameter(sequence + 2, "SizeXS", 12);
            builder.AddComponentParameter(sequence + 3, "SizeMD", 6);
            builder.AddAttribute(sequence + 4, "ChildContent", (RenderFragment)(column =>
            {
                column.OpenComponent<RadzenCard>(0);
                column.AddComponentParameter(1, "Style", "width:100%; padding:1rem;");
                column.AddAttribute(2, "ChildContent", cardContent);
                column.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Uses sequence through sequence+3, which is why each card's next item starts at 4 or 6.
        /// </summary>
        private static void AddCardTitle(RenderTreeBuilder builder, int sequence, string style, string text)
        {
            builder.OpenComponent<RadzenText>(sequence);
            builder.AddComponentParameter(sequence + 1, "Style", style);
            builder.AddComponentParameter(sequence + 2, "TextStyle", TextStyle.H4);
            builder.AddComponentParameter(sequence + 3, "Text", text);
            builder.CloseComponent();
        }

        /// <summary>
        /// The title count enumerates the deferred due query. A null list shows 0.
        /// </summary>
        private void BuildCoursesDueCard(RenderTreeBuilder card)
        {
            AddCardTitle(card, 0, "width:100%; margin-bottom:0.5rem;", $"Courses Due ({courses_due?.Count() ?? 0})");
            card.AddMarkupContent(4, "\r\n                            ");
            // Right-clicking any cell opens the course menu for that row's Course.
            AddGrid(card, 5, courses_due, "You have no courses due!", args => ShowCourseContextMenu(args, args.Data), columns =>
            {
                AddTextColumn<Course>(columns, 0, "Course Name", item => item.name);
                columns.AddMarkupContent(5, "\r\n                                    ");
                // RenderFragment<TItem> written as item => builder, so each row gets a split
                // button bound to its own course.
                AddOptionsColumn<Course>(columns, 6, item => button =>
                    AddSplitButton(button, true, "...", null, args => ContextMenuItemSelect(args.Value, item, null), items =>
                        AddSplitButtonItem(items, 0, "Attempt Course", "0", "edit", null)));
            });
        }

        /// <summary>
        /// Header with an inline title and a select bar, followed by the renewals grid.
        /// </summary>
        private void BuildRenewalsCard(RenderTreeBuilder card)
        {
            card.OpenElement(0, "div");
            card.AddAttribute(1, "style", "width:100%; margin:0px; border:0px; padding:0px;");
            AddCardTitle(card, 2, "margin-bottom:0.5rem; margin-right:0.5rem; display:inline-block;", $"Upcoming Renewals ({courses_renewals?.Count() ?? 0})");
            card.AddMarkupContent(6, "\r\n                                    ");
            card.OpenComponent<RadzenSelectBar<int>>(7);
            card.AddComponentParameter(8, "Style", "vertical-align:top;");
            card.AddComponentParameter(9, "Size", ButtonSize.Small);
            // Change discards its argument and calls RefreshRenewals, which reads selectedRenewal.
            card.AddComponentParameter(10, "Change", EventCallback.Factory.Create<int>(this, (int value) => RefreshRenewals()));
            card.AddComponentParameter(11, "Value", selectedRenewal);
            // Value, ValueChanged and ValueExpression together form the manual two-way binding for
            // selectedRenewal.
            card.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<int>(this, (int value) => { selectedRenewal = value; }));
            card.AddComponentParameter(13, "ValueExpression", (Expression<Func<int>>)(() => selectedRenewal));
            card.AddAttribute(14, "Items", (RenderFragment)(items =>
            {
                // AddSelectBarItem uses three sequences each, so items are spaced 0, 3, 6, 9.
                AddSelectBarItem(items, 0, 7, "7 days");
                AddSelectBarItem(items, 3, 14, "14 days");
                AddSelectBarItem(items, 6, 30, "30 days");
                AddSelectBarItem(items, 9, 60, "60 days");
            }));
            card.CloseComponent();
            card.CloseElement();
            card.AddMarkupContent(15, "\r\n                            ");
            // Rows are completions, so the right-click menu is given the completion's Course.
            AddGrid(card, 16, courses_renewals, "You have no courses needing renewal!", args => ShowCourseContextMenu(args, args.Data.Course), columns =>
            {
                AddTextColumn<CourseCompletion>(columns, 0, "Course Name", item => item.Course.name);
                columns.AddMarkupContent(5, "\r\n                                    ");
                // Shows the same deadline the filter tests, formatted with "d", the current
                // culture's short date pattern.
                AddTextColumn<CourseCompletion>(columns, 6, "Renewal Deadline", item => item.date_completed.GetValueOrDefault().AddMonths(item.Course.renewal_period_months.GetValueOrDefault()).ToString("d"));
                columns.AddMarkupContent(11, "\r\n                                    ");
                AddOptionsColumn<CourseCompletion>(columns, 12, item => button =>
                    AddSplitButton(button, true, "...", null, args => ContextMenuItemSelect(args.Value, item.Course, null), items =>
                        AddSplitButtonItem(items, 0, "Attempt Course", "0", "edit", null)));
            });
        }

        /// <summary>
        /// This card's split button does not always open its popup. Its main part shows a print
        /// icon with no text.
        /// </summary>
        private void BuildCertificatesCard(RenderTreeBuilder card)
        {
            AddCardTitle(card, 0, "width:100%; margin-bottom:0.5rem;", $"My Certificates ({courses_certificates?.Count() ?? 0})");
            card.AddMarkupContent(4, "\r\n                            ");
            AddGrid(card, 5, courses_certificates, "You have no certificates yet!", args => ShowCertificateContextMenu(args, args.Data), columns =>
            {
                // FileLink is only present from LoadUserData's expand, and RefreshRenewals never
                // changes this list.
                AddTextColumn<CourseCompletion>(columns, 0, "File Name", item => item.FileLink.filename_display);
                columns.AddMarkupContent(5, "\r\n                                    ");
                AddOptionsColumn<CourseCompletion>(columns, 6, item => button =>
                    AddSplitButton(button, false, null, "print", args => ContextMenuItemSelect(args?.Value, null, item), items =>
                    {
                        AddSplitButtonItem(items, 0, "View Attempt", "1", "quiz", null);
                        items.AddMarkupContent(5, "\r\n                                                    ");
                        AddSplitButtonItem(items, 6, "View Certificate", "2", "find_in_page", null);
                    }));
            });
        }

        /// <summary>
        /// Lists the latest pass per course, including those without a certificate.
        /// </summary>
        private void BuildPassedCoursesCard(RenderTreeBuilder card)
        {
            AddCardTitle(card, 0, "width:100%; margin-bottom:0.5rem;", $"Passed Courses ({courses_complete?.Count() ?? 0})");
            card.AddMarkupContent(4, "\r\n                            ");
            AddGrid(card, 5, courses_complete, "You have no completed courses yet!", args => ShowCourseCompletionContextMenu(args, args.Data), columns =>
            {
                AddTextColumn<CourseCompletion>(columns, 0, "Course Name", item => item.Course.name);
                columns.AddMarkupContent(5, "\r\n                                    ");
                AddOptionsColumn<CourseCompletion>(columns, 6, item => button =>
                    AddSplitButton(button, true, "...", null, args => ContextMenuItemSelect(args.Value, null, item), items =>
                        AddSplitButtonItem(items, 0, "View Certificate", "2", "find_in_page", item.file_link_id > 0)));
            });
        }

        /// <summary>
        /// Generic compact grid with its own empty-state text. It uses sequence through sequence+7.
        /// </summary>
        private void AddGrid<TItem>(RenderTreeBuilder builder, int sequence, IEnumerable<TItem> data, string emptyText, Func<DataGridCellMouseEventArgs<TItem>, Task> cellContextMenu, RenderFragment columns)
        {
            builder.OpenComponent<RadzenDataGrid<TItem>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Data", data);
            builder.AddComponentParameter(sequence + 2, "Density", Density.Compact);
            builder.AddComponentParameter(sequence + 3, "EmptyText", emptyText);
            // Wrapping the handler with this as receiver makes the page re-render after the
            // context-menu handler completes.
            builder.AddComponentParameter(sequence + 4, "CellContextMenu", EventCallback.Factory.Create<DataGridCellMouseEventArgs<TItem>>(this, cellContextMenu));
            builder.AddComponentParameter(sequence + 5, "ShowEmptyMessage", true);
            builder.AddAttribute(sequence + 6, "EmptyTemplate", (RenderFragment)(empty =>
            {
                empty.OpenComponent<RadzenText>(0);
                empty.AddComponentParameter(1, "Text", emptyText);
                empty.CloseComponent();
            }));
            builder.AddAttribute(sequence + 7, "Columns", columns);
            builder.CloseComponent();
        }

        /// <summary>
        /// Renders text(item) inside a RadzenText. It uses sequence through sequence+2.
        /// </summary>
        private static void AddTextColumn<TItem>(RenderTreeBuilder builder, int sequence, string title, Func<TItem, string> text)
        {
            builder.OpenComponent<RadzenDataGridColumn<TItem>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Title", title);
            builder.AddAttribute(sequence + 2, "Template", (RenderFragment<TItem>)(item => cell =>
            {
                cell.OpenComponent<RadzenText>(0);
                cell.AddComponentParameter(1, "Text", text(item));
                cell.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Fixed 90px, centred column with sorting and filtering switched off. It uses sequence
        /// through sequence+6.
        /// </summary>
        private static void AddOptionsColumn<TItem>(RenderTreeBuilder builder, int sequence, RenderFragment<TItem> template)
        {
            builder.OpenComponent<RadzenDataGridColumn<TItem>>(sequence);
            builder.AddComponentParameter(sequence + 1, "Title", "Options");
            builder.AddComponentParameter(sequence + 2, "Filterable", false);
            builder.AddComponentParameter(sequence + 3, "Width", "90px");
            builder.AddComponentParameter(sequence + 4, "Sortable", false);
            builder.AddComponentParameter(sequence + 5, "TextAlign", TextAlign.Center);
            builder.AddAttribute(sequence + 6, "Template", template);
            builder.CloseComponent();
        }

        /// <summary>
        /// Always rendered inside its own fragment, so fixed sequences 0 to 7 are enough. Text, and
        /// the Text variant with it, is set only when text is given. The icon is set only when icon
        /// is given.
        /// </summary>
        private void AddSplitButton(RenderTreeBuilder builder, bool alwaysOpenPopup, string text, string icon, Func<RadzenSplitButtonItem, Task> click, RenderFragment items)
        {
            builder.OpenComponent<RadzenSplitButton>(0);
            builder.AddComponentParameter(1, "AlwaysOpenPopup", alwaysOpenPopup);
            builder.AddComponentParameter(2, "Click", EventCallback.Factory.Create<RadzenSplitButtonItem>(this, click));
            if (text != null)
            {
                builder.AddComponentParameter(3, "Text", text);
                builder.AddComponentParameter(4, "Variant", Variant.Text);
            }
            if (icon != null)
            {
                builder.AddComponentParameter(5, "Icon", icon);
            }
            // Stops the click from propagating to enclosing elements such as the grid row.
            builder.AddEventStopPropagationAttribute(6, "onclick", true);
            builder.AddAttribute(7, "ChildContent", items);
            builder.CloseComponent();
        }

        /// <summary>
        /// A null visible leaves the Visible parameter unset, so the item uses the component's
        /// default. It uses sequence through sequence+4.
        /// </summary>
        private static void AddSplitButtonItem(RenderTreeBuilder builder, int sequence, string text, string value, string icon, bool? visible)
        {
            builder.OpenComponent<RadzenSplitButtonItem>(sequence);
            builder.AddComponentParameter(sequence + 1, "Text", text);
            builder.AddComponentParameter(sequence + 2, "Value", value);
            builder.AddComponentParameter(sequence + 3, "Icon", icon);
            if (visible != null)
            {
                builder.AddComponentParameter(sequence + 4, "Visible", visible.Value);
            }
            builder.CloseComponent();
        }

        /// <summary>
        /// Adds one select bar option with an int value and its label. It uses sequence through
        /// sequence+2.
        /// </summary>
        private static void AddSelectBarItem(RenderTreeBuilder builder, int sequence, int value, string text)
        {
            builder.OpenComponent<RadzenSelectBarItem>(sequence);
            builder.AddComponentParameter(sequence + 1, "Value", value);
            builder.AddComponentParameter(sequence + 2, "Text", text);
            builder.CloseComponent();
        }

        public class DataObject { public string property { get; set; } public int value { get; set; } public int id { get; set; } }
    }
}
