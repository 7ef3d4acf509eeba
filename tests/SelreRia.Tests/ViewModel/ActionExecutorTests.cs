/*
 * Checks ActionExecutor.Execute. An assistant action evaluates each key and formula pair and sends
 * one navigate event to the assistant carrying an AssistantCommand, which the double records in
 * Events. Actions without usable details send nothing.
 */
using global::Shared;
using global::Shared.Salesflow.Action;
using global::ViewModel.Salesflow.Action;
using Newtonsoft.Json.Linq;
using SelreRia.Models;
using SelreRia.Tests.Shared;
using Xunit;

namespace SelreRia.Tests.ViewModel
{
    public class ActionExecutorTests
    {
        private readonly ServiceInteractionsDouble _services = new ServiceInteractionsDouble { LogFactory = new ClientLogger("tests") };

        /// <summary>
        /// An assistant action as the salesflow configuration gives it: its values are key and formula pairs.
        /// </summary>
        private static SalesflowAction AssistantAction(params (string Key, string Formula)[] values)
        {
            // values starts empty and gains one key and formula object per pair.
            var json = new JObject { ["id"] = "ask-pipeline", ["type"] = "assistant", ["label"] = "Ask", ["values"] = new JArray() };
            foreach (var (key, formula) in values)
            {
                ((JArray)json["values"]).Add(new JObject { ["key"] = key, ["formula"] = formula });
            }

            return SalesflowAction.BuildFromJson(json);
        }

        /// <summary>
        /// Runs the action with null as the second argument and unwraps the AssistantCommand from
        /// the single navigate event, failing if anything else was sent.
        /// </summary>
        private AssistantCommand Execute(IVelririxAction action)
        {
            new ActionExecutor(_services, null).Execute(action, null);
            var navigate = Assert.IsType<AppNavigateEventData>(Assert.Single(_services.Events));
            Assert.Equal(AppNavigateEventData.NavigationTarget.Assistant, navigate.NavigateTo);
            return Assert.IsType<AssistantCommand>(navigate.Data);
        }

        [Fact]
        public void Assistant_NavigatesToTheAssistantWithTheIntentAndTheOtherValuesAsArgs()
        {
            // The formulas are evaluated: a quoted string, & joining two strings into Closed Won,
            // and 1 + 2 giving the decimal 3. The intent key becomes Intent and is kept out of
            // Args.
            var command = Execute(AssistantAction(("intent", "\"pipeline\""), ("stage", "\"Closed \" & \"Won\""), ("count", "1 + 2")));

            Assert.Equal("pipeline", command.Intent);
            Assert.Equal("Closed Won", (string)command.Args["stage"]);
            Assert.Equal(3m, (decimal)command.Args["count"]);
            Assert.False(command.Args.ContainsKey("intent"));
        }

        [Fact]
        public void Assistant_LeavesOutAValueWhoseFormulaFails()
        {
            // The failing formula's key is missing from Args, while the intent is still set.
            var command = Execute(AssistantAction(("intent", "\"pipeline\""), ("owner", "NOSUCHFUNCTION(1)")));

            Assert.Equal("pipeline", command.Intent);
            Assert.False(command.Args.ContainsKey("owner"));
        }

        [Fact]
        public void ActionsNamingNothing_DoNothing()
        {
            var executor = new ActionExecutor(_services, null);

            // A null action, and a punchout and a delete built with no other details, each leave
            // Events empty.
            executor.Execute(null, null);
            executor.Execute(new VelririxAction.Builder().SetActionType("punchout").Build(), null);
            executor.Execute(new VelririxAction.Builder().SetActionType("delete").Build(), null);

            Assert.Empty(_services.Events);
        }
    }
}
