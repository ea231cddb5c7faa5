/*
 * Builds the terms-and-conditions page directly as a render tree. It emits a page title, then a
 * Radzen row with one full-width column holding a heading and the policy text as fixed HTML
 * markup, then a second row with a bottom margin and an empty column. Nothing is read from state
 * or parameters, so every render produces the same tree. Each child content is a nested lambda
 * that writes into the builder its parent component passes in, so the nesting of the lambdas
 * matches the nesting of the rendered elements.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Radzen;
using Radzen.Blazor;

namespace MELLETIX.Client.Pages
{
    [Route("/terms-and-conditions")]
    public class Terms : ComponentBase
    {
        /// <summary>
        /// Sequence numbers are literal constants, one per call site, and keep rising through the
        /// nested lambdas: 2 inside the title, 6 to 14 inside the first row. The diff matches
        /// frames by these numbers, so a new call needs its own unused number rather than a
        /// computed one.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            // The fragment does not run here. PageTitle invokes it when it renders, passing its
            // own builder in as title, and the text it writes becomes the document title.
            builder.AddAttribute(1, "ChildContent", (RenderFragment)((title) => {
                title.AddContent(2, "Privacy Policy");
            }
            ));
            builder.CloseComponent();
            // Inserts a line break as raw markup between the title and the first row; it only adds
            // whitespace to the output.
            builder.AddMarkupContent(3, "\r\n");
            builder.OpenComponent<RadzenRow>(4);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)((row) => {
                row.OpenComponent<RadzenColumn>(6);
                // Size 12 makes the column span the full width of the row's twelve-column grid.
                row.AddComponentParameter(7, "Size", 12);
                row.AddAttribute(8, "ChildContent", (RenderFragment)((column) => {
                    column.OpenComponent<RadzenText>(9);
                    column.AddComponentParameter(10, "Text", "T.O.M.E. Terms of Use");
                    // TextStyle gives the text the look of a level-3 heading, while TagName makes
                    // the element an h1, so the appearance and the document outline differ.
                    column.AddComponentParameter(11, "TextStyle", TextStyle.H3);
                    column.AddComponentParameter(12, "TagName", TagName.H1);
                    column.CloseComponent();
                    column.AddMarkupContent(13, "\r\n        ");
                    // AddMarkupContent inserts the string as raw HTML without encoding, so its
                    // tags render as elements, and each doubled quote in the verbatim string
                    // produces one quote character. The policy text exists only in this literal,
                    // so changing the page means editing it here.
                    column.AddMarkupContent(14, @"<p>
        This Privacy Policy governs the manner in which Galvedex Technology Services (""T.O.M.E."", ""we"", ""us"", or ""our"") collects, uses, maintains, and discloses information collected from users (each, a ""User"") of the T.O.M.E. application (""App""). This Privacy Policy applies to the App and all products and services offered by T.O.M.E..
        <br>
        <br>
        <strong>1. Personal Information Collection:</strong>
        <br>
        <br>
        We may collect personal identification information from Users in various ways, including but not limited to, when Users visit our App, register on the App, place an order, subscribe to the newsletter, respond to a survey, fill out a form, and in connection with other activities, services, features, or resources we make available on our App. Users may be asked for, as appropriate, name, email address, mailing address, phone number, and credit card information. Users may, however, visit our App anonymously. We will collect personal identification information from Users only if they voluntarily submit such information to us. Users can always refuse to supply personally identification information, except that it may prevent them from engaging in certain App-related activities.
        <br>
        <br>
        <strong>2. Non-Personal Information Collection:</strong>
        <br>
        <br>
        We may collect non-personal identification information about Users whenever they interact with our App. Non-personal identification information may include the type of device and technical information about Users' means of connection to our App, such as the operating system, the Internet service providers utilized, and other similar information.
        <br>
        <br>
        <strong>3. How We Use Collected Information:</strong>
        <br>
        <br>
        T.O.M.E. may collect and use Users' personal information for the following purposes:
        <br>
        <br>
        <ul><li>To personalize user experience: We may use information in the aggregate to understand how our Users as a group use the services and resources provided on our App.</li>
        <li>To improve our App: We continually strive to improve our App offerings based on the information and feedback we receive from you.</li>
        <li>To process transactions: We may use the information Users provide about themselves when placing an order only to provide service to that order. We do not share this information with outside parties except to the extent necessary to provide the service.</li>
        <li>To send periodic emails: We may use the email address to send User information and updates. It may also be used to respond to their inquiries, questions, and/or other requests. If User decides to opt-in to our mailing list, they will receive emails that may include company news, updates, related product or service information, etc. If at any time the User would like to unsubscribe from receiving future emails, we include detailed unsubscribe instructions at the bottom of each email or User may contact us via our App.</li></ul>
        <strong>4. Data Security:</strong>
        <br>
        <br>
        We adopt appropriate data collection, storage, and processing practices and security measures to protect against unauthorized access, alteration, disclosure, or destruction of Users' personal information, username, password, transaction information, and data stored on our App.
        <br>
        <br>
        <strong>5. Changes to This Privacy Policy:</strong>
        <br>
        <br>
        T.O.M.E. has the discretion to update this Privacy Policy at any time. When we do, we will revise the updated date at the bottom of this page. We encourage Users to frequently check this page for any changes to stay informed about how we are helping to protect the personal information we collect. You acknowledge and agree that it is your responsibility to review this Privacy Policy periodically and become aware of modifications.
        <br>
        <br>
        <strong>6. Your Acceptance of These Terms:</strong>
        <br>
        <br>
        By using this App, you signify your acceptance of this Privacy Policy. If you do not agree to this policy, please do not use our App. Your continued use of the App following the posting of changes to this Privacy Policy will be deemed your acceptance of those changes.
        <br>
        <br>
        <strong>7. Contacting Us:</strong>
        <br>
        <br>
        If you have any questions about this Privacy Policy, the practices of this App, your dealings with this App, or to request the deletion of your account please contact us at:
        <br>
        <br>
        Galvedex Technology Services
        support@galvedex.example
        <br>
        <br>
        This document was last updated on 11/04/2024 11:10:00 AM CST.</p>");
                }
                ));
                // Closes the RadzenColumn opened above through the same row builder; each Open
                // must be paired with a Close on the same builder or the render tree is malformed.
                row.CloseComponent();
            }
            ));
            // Closes the first RadzenRow, whose only content was the column fragment above.
            builder.CloseComponent();
            builder.AddMarkupContent(15, "\r\n");
            builder.OpenComponent<RadzenRow>(16);
            // The bottom margin is this row's only visible effect, since its single column gets no
            // content.
            builder.AddComponentParameter(17, "Style", "margin-bottom:1rem;");
            builder.AddAttribute(18, "ChildContent", (RenderFragment)((row) => {
                row.OpenComponent<RadzenColumn>(19);
                row.AddComponentParameter(20, "Size", 12);
                // The column is closed without a ChildContent attribute, so it renders empty.
                row.CloseComponent();
            }
            ));
            builder.CloseComponent();
        }
    }
}
