using MELLETIX.Server.Models.melletix;

namespace MELLETIX.Client
{
    public class AutomationService
    {
        private readonly IConfiguration configuration;

        public AutomationService(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        // runs the invite flow, which mails the user the tenant's name and the invite code
        public async Task flow_inviteUser(User user, string inviteCode, string tenantName)
        {
            await FlowService.RunFlow(configuration["Flows:InviteUser"], int.Parse(inviteCode), user.email, tenantName);
        }
    }
}
