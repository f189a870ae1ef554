public interface NameReferenceableEntity {

	string getReferenceName();

}
