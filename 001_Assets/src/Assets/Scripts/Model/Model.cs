// The Model namespace the UI code imports; the model classes themselves live in the global namespace.
namespace Model {
}
