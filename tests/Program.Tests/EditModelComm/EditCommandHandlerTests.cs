/*
 * Drives EditCommandHandler with no comm client against a fresh Config, checking undo and redo,
 * and checking that a command stamped with an old config version is refused. xUnit makes a new
 * instance for each test, so every test starts with its own handler and config.
 */
using SELLELIN.valreNo.EditModel;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.EditCommands;
using Xunit;

namespace Program.Tests.EditModelComm
{
    /// <summary>
    /// EditCommandHandler without a comm client applies each edit to the model at once, as it does
    /// after the appliance accepted it.
    /// </summary>
    public class EditCommandHandlerTests
    {
        private readonly Config config = new Config(new ConfigObjectFactory());
        private readonly EditCommandHandler handler;

        public EditCommandHandlerTests()
        {
            // The handler is built with nulls for its comm client and third argument and gets a
            // CommandFactory over the same ConfigObjectFactory.
            handler = new EditCommandHandler(null, config, null, new CommandFactory(new ConfigObjectFactory()));
        }

        [Fact]
        public void EditIsAppliedUndoneAndRedone()
        {
            handler.ExecuteCommandImmediate(new CreateProjectCommand(config.ConfigVersion, new Project("Line1")));
            Assert.True(config.Projects.Contains("Line1"));

            handler.ExecuteCommandImmediate(new UndoCommand(config.ConfigVersion));
            Assert.False(config.Projects.Contains("Line1"));

            handler.ExecuteCommandImmediate(new RedoCommand(config.ConfigVersion));
            Assert.True(config.Projects.Contains("Line1"));
            // Create, undo and redo each count as one applied edit, so the version reaches 3.
            Assert.Equal(3, config.ConfigVersion);
        }

        [Fact]
        public void EditMadeOnAnOlderVersionIsRefused()
        {
            handler.ExecuteCommandImmediate(new CreateProjectCommand(config.ConfigVersion, new Project("Line1")));

            // After the first edit the version is no longer 0, so this command is out of date and
            // Line2 is not created.
            handler.ExecuteCommandImmediate(new CreateProjectCommand(0, new Project("Line2")));

            Assert.False(config.Projects.Contains("Line2"));
        }
    }
}
